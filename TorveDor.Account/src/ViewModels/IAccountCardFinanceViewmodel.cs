namespace TorveDor.Account.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the finance tab of the account card.
    /// </summary>
    public interface IAccountCardFinanceViewmodel
    {
    }
}
