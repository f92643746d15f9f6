namespace TorveDor.Item.ViewModels
{
    /// <summary>
    /// The popup in which chat picks an item to attach.
    /// </summary>
    public interface IChatAddItemViewModel
    {
    }
}
