namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The popup that picks a warehouse.
    /// </summary>
    public interface IWarehouseBrowserViewModel
    {
    }
}
