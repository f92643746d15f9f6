namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The card of one field service document, online or offline.
    /// </summary>
    public interface IFSDocumentCardViewModel
    {
    }
}
