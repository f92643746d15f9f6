namespace TorveDor.Document.ViewModels
{
    /// <summary>
    /// The screen that edits a note, or writes a new one when no note id is passed.
    /// </summary>
    public interface INoteEditViewModel
    {
    }
}
