namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The popup that picks an hour type.
    /// </summary>
    public interface IHourTypeBrowserViewModel
    {
    }
}
