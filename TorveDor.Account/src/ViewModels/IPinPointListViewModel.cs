namespace TorveDor.Account.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the list that locates my accounts on the map.
    /// </summary>
    public interface IPinPointListViewModel
    {
    }
}
