namespace TorveDor.Document.Controls.ViewModels
{
    /// <summary>
    /// The popup with the actions of a document card or editor.
    /// </summary>
    public interface IDocumentActionsPopupViewModel
    {
    }
}
