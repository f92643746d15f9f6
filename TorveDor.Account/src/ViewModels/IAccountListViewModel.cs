namespace TorveDor.Account.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the account list.
    /// </summary>
    public interface IAccountListViewModel
    {
    }
}
