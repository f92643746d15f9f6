namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The popup that picks a configuration.
    /// </summary>
    public interface IConfigurationsViewModel
    {
    }
}
