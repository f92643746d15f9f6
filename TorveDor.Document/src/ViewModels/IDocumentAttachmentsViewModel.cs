namespace TorveDor.Document.ViewModels
{
    /// <summary>
    /// The popup that lists a document's attachments and opens the one tapped.
    /// </summary>
    public interface IDocumentAttachmentsViewModel
    {
    }
}
