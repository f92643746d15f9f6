namespace Calvetro.SelfService.ViewModels
{
    /// <summary>
    /// The personal files screen, opened from the menu.
    /// </summary>
    public interface IPersonalFilesViewModel
    {
    }
}
