namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The popup that adds or edits a material line of a job.
    /// </summary>
    public interface IMaterialLineViewModel
    {
    }
}
