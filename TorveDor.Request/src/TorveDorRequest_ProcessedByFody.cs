/*
 * Records two version strings as internal constants, excluded from code coverage.
 */
using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
internal class TorveDorRequest_ProcessedByFody
{
    internal const string FodyVersion = "6.6.4.0";
    internal const string PropertyChanged = "4.1.0.0";
}
