namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The popup that lists a field service document's attachments.
    /// </summary>
    public interface IFSDocumentAttachmentsViewModel
    {
    }
}
