namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The delivery-note preview built on the device before signing.
    /// </summary>
    public interface IDevicePreviewViewModel
    {
    }
}
