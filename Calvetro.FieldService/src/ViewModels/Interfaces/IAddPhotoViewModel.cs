namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The popup that takes photos for a job and uploads them; sends "PhotoAdded" when done.
    /// </summary>
    public interface IAddPhotoViewModel
    {
    }
}
