namespace TorveDor.Absence.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the sick-leave card.
    /// </summary>
    public interface ISickLeaveCardViewModel
    {
    }
}
