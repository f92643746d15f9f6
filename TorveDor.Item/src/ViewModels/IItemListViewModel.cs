namespace TorveDor.Item.ViewModels
{
    /// <summary>
    /// The item list screen, opened from the menu.
    /// </summary>
    public interface IItemListViewModel
    {
    }
}
