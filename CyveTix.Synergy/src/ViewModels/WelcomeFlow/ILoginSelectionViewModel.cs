namespace CyveTix.Synergy.ViewModels.WelcomeFlow
{
    /// <summary>
    /// Navigation key of the login selection screen (Synergy login or demo).
    /// </summary>
    public interface ILoginSelectionViewModel
    {
    }
}
