// ReSharper disable InconsistentNaming

/// <summary>
/// Settings for Fody.
/// </summary>
internal class CyveTixSynergy_ProcessedByFody
{
    /// <summary>
    /// The configured Fody version.
    /// </summary>
    internal const string FodyVersion = "6.1.1.0";

    /// <summary>
    /// The configured Fody/PropertyChanged version.
    /// </summary>
    internal const string PropertyChanged = "3.2.8.0";
}
