namespace TorveDor.Document.ViewModels
{
    /// <summary>
    /// The notes list screen, opened from the menu.
    /// </summary>
    public interface INotesListViewModel
    {
    }
}
