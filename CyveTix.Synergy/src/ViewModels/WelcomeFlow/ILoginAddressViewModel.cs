namespace CyveTix.Synergy.ViewModels.WelcomeFlow
{
    /// <summary>
    /// Navigation key of the screen where the server address is typed, scanned or dropped.
    /// </summary>
    public interface ILoginAddressViewModel
    {
    }
}
