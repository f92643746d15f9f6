namespace Calvetro.SelfService.ViewModels
{
    /// <summary>
    /// The salary slips screen, opened from the menu.
    /// </summary>
    public interface IPayrollListViewModel
    {
    }
}
