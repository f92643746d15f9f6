namespace TorveDor.Account.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the social tab of the account card.
    /// </summary>
    public interface IAccountCardSocialViewModel
    {
    }
}
