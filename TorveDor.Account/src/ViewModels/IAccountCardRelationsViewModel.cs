namespace TorveDor.Account.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the relations tab of the account card.
    /// </summary>
    public interface IAccountCardRelationsViewModel
    {
    }
}
