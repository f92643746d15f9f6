namespace TorveDor.Absence.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the screen that reports sick.
    /// </summary>
    public interface INewSickLeaveViewModel
    {
    }
}
