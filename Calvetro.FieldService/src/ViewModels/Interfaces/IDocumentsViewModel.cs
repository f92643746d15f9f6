namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The documents and contracts of a job, or the recent ones.
    /// </summary>
    public interface IDocumentsViewModel
    {
    }
}
