namespace CyveTix.Synergy.ViewModels
{
    /// <summary>
    /// Navigation key of the screen that asks for a new password after authentication failed.
    /// </summary>
    public interface IChangePasswordViewModel
    {
    }
}
