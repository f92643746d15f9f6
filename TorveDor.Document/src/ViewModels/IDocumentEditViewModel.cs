namespace TorveDor.Document.ViewModels
{
    /// <summary>
    /// The screen that edits or creates a document.
    /// </summary>
    public interface IDocumentEditViewModel
    {
    }
}
