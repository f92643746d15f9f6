namespace TorveDor.Document.ViewModels
{
    /// <summary>
    /// The popup in which chat picks a document to share.
    /// </summary>
    public interface IChatAddDocumentViewModel
    {
    }
}
