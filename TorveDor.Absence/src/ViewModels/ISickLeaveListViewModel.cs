namespace TorveDor.Absence.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the sick-leave list.
    /// </summary>
    public interface ISickLeaveListViewModel
    {
    }
}
