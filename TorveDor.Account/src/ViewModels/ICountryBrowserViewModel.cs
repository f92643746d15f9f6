namespace TorveDor.Account.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the drawer that picks a country.
    /// </summary>
    public interface ICountryBrowserViewModel
    {
    }
}
