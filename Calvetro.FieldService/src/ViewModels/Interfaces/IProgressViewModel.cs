namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The popup that shows the progress of a long download or upload.
    /// </summary>
    public interface IProgressViewModel
    {
    }
}
