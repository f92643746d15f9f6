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
}
