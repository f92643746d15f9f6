namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The jobs that could not be sent to the server, with their errors.
    /// </summary>
    public interface IConflictListViewModel
    {
    }
}
