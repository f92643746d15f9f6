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

    /// <summary>
    /// The segments of the document editor, by their identifiers 0, 1 and 2.
    /// </summary>
    public enum SegmentNames
    {
        Body,
        Attachments,
        Properties
    }
}
