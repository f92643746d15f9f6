namespace TorveDor.Social.ViewModels
{
    /// <summary>
    /// Navigation key for a post card with its replies and likes; SocialModule maps it to its view model and view.
    /// </summary>
    public interface IPostCardViewModel
    {
    }
}
