namespace TorveDor.Account.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the social tab of the contact card.
    /// </summary>
    public interface IContactCardSocialViewModel
    {
    }
}
