namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The popup that picks a material item from one warehouse.
    /// </summary>
    public interface IItemBrowserViewModel
    {
    }
}
