namespace TorveDor.Social.ViewModels
{
    /// <summary>
    /// Navigation key for the entity step of the new-post composer; SocialModule maps it to its view model and view.
    /// </summary>
    public interface INewSocialPostSelectEntityViewModel
    {
    }
}
