namespace TorveDor.Account.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the contact card.
    /// </summary>
    public interface IContactCardViewModel
    {
    }
}
