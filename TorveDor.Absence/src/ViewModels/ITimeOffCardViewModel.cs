namespace TorveDor.Absence.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the time-off card.
    /// </summary>
    public interface ITimeOffCardViewModel
    {
    }
}
