namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The delivery note from the report server, shown as a PDF before signing.
    /// </summary>
    public interface ISSRSPreviewViewModel
    {
    }
}
