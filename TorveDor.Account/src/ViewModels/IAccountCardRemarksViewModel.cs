namespace TorveDor.Account.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the remarks tab of the account card.
    /// </summary>
    public interface IAccountCardRemarksViewModel
    {
    }
}
