namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The remarks of one job card; sends "RemarksSaved" when the technician's remarks are saved.
    /// </summary>
    public interface IRemarksViewModel
    {
    }
}
