namespace TorveDor.Item.ViewModels
{
    /// <summary>
    /// The compact item card: code, description, note and picture of one item.
    /// </summary>
    public interface IItemCardViewModel
    {
    }
}
