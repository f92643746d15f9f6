namespace TorveDor.Document.ViewModels
{
    /// <summary>
    /// The document card: body, attachments, info and actions of one document.
    /// </summary>
    public interface IDocumentCardViewModel
    {
    }
}
