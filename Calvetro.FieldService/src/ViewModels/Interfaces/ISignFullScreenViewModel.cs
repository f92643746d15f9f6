namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The full-screen landscape signature page.
    /// </summary>
    public interface ISignFullScreenViewModel
    {
    }
}
