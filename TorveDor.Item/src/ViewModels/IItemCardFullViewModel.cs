namespace TorveDor.Item.ViewModels
{
    /// <summary>
    /// The full item card, with its monitor of related documents and requests.
    /// </summary>
    public interface IItemCardFullViewModel
    {
    }
}
