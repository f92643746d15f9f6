namespace TorveDor.Social.ViewModels
{
    /// <summary>
    /// Navigation key for the timeline (activity feed); SocialModule maps it to its view model and view.
    /// </summary>
    public interface IActivityFeedViewModel
    {
    }
}
