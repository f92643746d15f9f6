namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The overview of the hours booked per day.
    /// </summary>
    public interface IZALREZOHourOverviewViewModel
    {
    }
}
