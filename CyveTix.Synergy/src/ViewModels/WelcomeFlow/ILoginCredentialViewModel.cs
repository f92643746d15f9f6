namespace CyveTix.Synergy.ViewModels.WelcomeFlow
{
    /// <summary>
    /// Navigation key of the user name and password screen.
    /// </summary>
    public interface ILoginCredentialViewModel
    {
    }
}
