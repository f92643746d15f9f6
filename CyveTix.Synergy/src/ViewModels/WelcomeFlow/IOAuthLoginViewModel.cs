namespace CyveTix.Synergy.ViewModels.WelcomeFlow
{
    /// <summary>
    /// Navigation key of the Auth0 or WAAD sign-in page.
    /// </summary>
    public interface IOAuthLoginViewModel
    {
    }
}
