namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The past and related jobs of a configuration or job.
    /// </summary>
    public interface IHistoryViewModel
    {
    }
}
