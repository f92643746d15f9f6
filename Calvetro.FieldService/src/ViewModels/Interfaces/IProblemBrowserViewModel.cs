namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The popup that picks a problem.
    /// </summary>
    public interface IProblemBrowserViewModel
    {
    }
}
