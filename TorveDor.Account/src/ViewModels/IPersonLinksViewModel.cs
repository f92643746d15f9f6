namespace TorveDor.Account.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the links of a natural person to accounts and contacts.
    /// </summary>
    public interface IPersonLinksViewModel
    {
    }
}
