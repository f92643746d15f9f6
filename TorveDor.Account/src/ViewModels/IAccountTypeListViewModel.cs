namespace TorveDor.Account.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the list that picks the type of a new account.
    /// </summary>
    public interface IAccountTypeListViewModel
    {
    }
}
