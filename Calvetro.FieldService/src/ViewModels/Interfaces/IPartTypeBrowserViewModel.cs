namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The popup that picks a part type of a material line.
    /// </summary>
    public interface IPartTypeBrowserViewModel
    {
    }
}
