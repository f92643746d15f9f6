namespace TorveDor.Document.ViewModels
{
    /// <summary>
    /// The list of document types to pick one for a new document.
    /// </summary>
    public interface IDocumentTypeListViewModel
    {
    }
}
