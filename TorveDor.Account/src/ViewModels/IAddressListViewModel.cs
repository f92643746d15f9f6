namespace TorveDor.Account.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the popup listing an account's addresses.
    /// </summary>
    public interface IAddressListViewModel
    {
    }
}
