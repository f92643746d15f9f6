namespace TorveDor.Account.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the contact editor.
    /// </summary>
    public interface IEditContactViewModel
    {
    }
}
