namespace CyveTix.App.Scanner
{
    /// <summary>
    /// Settings handed to a hardware scanner: which trigger starts a read.
    /// </summary>
    public interface IScannerConfig
    {
        TriggerType TriggerType { get; }
    }
}
