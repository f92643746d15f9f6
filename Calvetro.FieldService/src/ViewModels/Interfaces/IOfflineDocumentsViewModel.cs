namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The documents stored on the device.
    /// </summary>
    public interface IOfflineDocumentsViewModel
    {
    }
}
