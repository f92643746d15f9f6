namespace CyveTix.App.ViewModels.UserSettings
{
    /// <summary>
    /// Success callbacks for verifying, removing and enabling the PIN from security settings.
    /// </summary>
    public interface ISecuritySettingsViewModel
    {
        void VerifiedWithSuccess();

        void PinRemovedWithSuccess();

        void PinEnabledWithSuccess();
    }
}
