namespace TorveDor.Account.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the marketing tab of the account card.
    /// </summary>
    public interface IAccountCardMarketingViewModel
    {
    }
}
