namespace TorveDor.Document.ViewModels
{
    /// <summary>
    /// The document list screen, opened from the menu or a monitor tile.
    /// </summary>
    public interface IDocumentListViewModel
    {
    }
}
