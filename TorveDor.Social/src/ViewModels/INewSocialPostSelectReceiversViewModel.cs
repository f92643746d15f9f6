namespace TorveDor.Social.ViewModels
{
    /// <summary>
    /// Navigation key for the receivers step of the new-post composer; SocialModule maps it to its view model and view.
    /// </summary>
    public interface INewSocialPostSelectReceiversViewModel
    {
    }
}
