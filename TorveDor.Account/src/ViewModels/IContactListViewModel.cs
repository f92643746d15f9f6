namespace TorveDor.Account.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the contact list.
    /// </summary>
    public interface IContactListViewModel
    {
    }
}
