namespace TorveDor.Absence.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the time-off list.
    /// </summary>
    public interface ITimeOffListViewModel
    {
    }
}
