namespace TorveDor.Social.ViewModels
{
    /// <summary>
    /// Navigation key for the list of social groups; SocialModule maps it to its view model and view.
    /// </summary>
    public interface IGroupsListViewModel
    {
    }
}
