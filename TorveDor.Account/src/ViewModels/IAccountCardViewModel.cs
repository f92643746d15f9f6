namespace TorveDor.Account.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the account card.
    /// </summary>
    public interface IAccountCardViewModel
    {
    }
}
