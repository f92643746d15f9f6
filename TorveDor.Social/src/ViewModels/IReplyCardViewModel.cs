namespace TorveDor.Social.ViewModels
{
    /// <summary>
    /// Navigation key for a reply (comment) card; SocialModule maps it to its view model and view.
    /// </summary>
    public interface IReplyCardViewModel
    {
    }
}
