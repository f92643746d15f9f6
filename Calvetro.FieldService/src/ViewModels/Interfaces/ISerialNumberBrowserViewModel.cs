namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The popup that picks a serial number.
    /// </summary>
    public interface ISerialNumberBrowserViewModel
    {
    }
}
