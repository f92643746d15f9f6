namespace TorveDor.Social.ViewModels
{
    /// <summary>
    /// Navigation key for the social push settings; SocialModule maps it to its view model and view.
    /// </summary>
    public interface ISocialPushSettingsViewModel
    {
    }
}
