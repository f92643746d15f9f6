namespace TorveDor.Social.ViewModels
{
    /// <summary>
    /// Navigation key for a group's members and settings; SocialModule maps it to its view model and view.
    /// </summary>
    public interface IGroupInfoViewModel
    {
    }
}
