namespace Calvetro.Synergy.ViewModels
{
    /// <summary>
    /// The first-start menu picker, opened by SynergyApplicationInfo.FirstStartupAction.
    /// </summary>
    public interface IMenuSelectorViewModel
    {
    }
}
