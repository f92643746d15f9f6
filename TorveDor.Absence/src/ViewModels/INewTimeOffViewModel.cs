namespace TorveDor.Absence.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the screen that enters a time-off request.
    /// </summary>
    public interface INewTimeOffViewModel
    {
    }
}
