namespace TorveDor.Social.ViewModels
{
    /// <summary>
    /// Navigation key for a group card with its posts; SocialModule maps it to its view model and view.
    /// </summary>
    public interface IGroupCardViewModel
    {
    }
}
