namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The popup that picks a solution for a problem.
    /// </summary>
    public interface ISolutionBrowserViewModel
    {
    }
}
