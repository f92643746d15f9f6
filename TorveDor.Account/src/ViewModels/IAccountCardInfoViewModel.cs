namespace TorveDor.Account.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the info tab of the account card.
    /// </summary>
    public interface IAccountCardInfoViewModel
    {
    }
}
