namespace TorveDor.Account.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the free fields tab of the account card.
    /// </summary>
    public interface IAccountCardFreeFieldsViewModel
    {
    }
}
