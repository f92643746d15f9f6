namespace TorveDor.Document.ViewModels
{
    /// <summary>
    /// The popup with the creator, modifier, account and contact of a document.
    /// </summary>
    public interface IDocumentInfoViewModel
    {
    }
}
