namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The popup that lists the errors of one conflicting job.
    /// </summary>
    public interface IConflictErrorsViewModel
    {
    }
}
