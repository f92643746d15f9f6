/// <summary>
/// Holds two internal string constants labelled for Fody and its PropertyChanged weaver.
/// </summary>
class TorveDorAbsence_ProcessedByFody
{
  internal const string FodyVersion = "6.3.0.0";
  internal const string PropertyChanged = "3.3.1.0";
}
