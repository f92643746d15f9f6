namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The popup that adds or edits an hour line of a job.
    /// </summary>
    public interface IHourLineViewModel
    {
    }
}
