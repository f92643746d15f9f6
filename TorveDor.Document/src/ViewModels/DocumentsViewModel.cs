namespace TorveDor.Document.ViewModels
{
    public enum DocumentsViewMode
    {
        List,
        Summary
    }

    /// <summary>
    /// None means no note card is open.
    /// </summary>
    public enum CardMode
    {
        None,
        View,
        Edit
    }

    /// <summary>
    /// Which card a document list row opens: notes (type 86) open the note editor, payroll slips
    /// (type 4) their slip, any other type the document card.
    /// </summary>
    public enum DocumentType
    {
        Document,
        NotesCard,
        PayrollCard
    }
}
