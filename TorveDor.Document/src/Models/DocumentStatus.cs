namespace TorveDor.Document.Models
{
    /// <summary>
    /// Workflow status of a document as the server numbers it (Document.Status).
    /// </summary>
    public enum DocumentStatus
    {
        Draft = 10,
        Active = 20,
        CheckedOut = 30
    }
}
