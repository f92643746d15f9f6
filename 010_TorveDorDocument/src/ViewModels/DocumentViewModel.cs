namespace TorveDor.Document.ViewModels
{
    public enum DocumentTab
    {
        Body,
        Attachments,
        Info
    }

    /// <summary>
    /// None marks a note not tied to any record; it is kept last.
    /// </summary>
    public enum DocumentSource
    {
        Account,
        Contact,
        Project,
        Item,
        Employee,
        Opportunity,
        None
    }
}
