namespace TorveDor.Account.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the map of nearby accounts.
    /// </summary>
    public interface INearbyViewModel
    {
    }
}
