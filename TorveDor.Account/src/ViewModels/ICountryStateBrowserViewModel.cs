namespace TorveDor.Account.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the drawer that picks a state of a country.
    /// </summary>
    public interface ICountryStateBrowserViewModel
    {
    }
}
