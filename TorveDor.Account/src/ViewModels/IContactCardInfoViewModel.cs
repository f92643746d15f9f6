namespace TorveDor.Account.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the info tab of the contact card.
    /// </summary>
    public interface IContactCardInfoViewModel
    {
    }
}
