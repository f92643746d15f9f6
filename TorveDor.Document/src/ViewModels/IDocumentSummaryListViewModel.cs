namespace TorveDor.Document.ViewModels
{
    /// <summary>
    /// The popup with the number of documents per type.
    /// </summary>
    public interface IDocumentSummaryListViewModel
    {
    }
}
