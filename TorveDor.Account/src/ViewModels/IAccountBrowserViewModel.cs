namespace TorveDor.Account.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the popup that picks an account.
    /// </summary>
    public interface IAccountBrowserViewModel
    {
    }
}
