namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The configuration of a job, edited and sent back with "ConfigurationSaved".
    /// </summary>
    public interface IConfigurationViewModel
    {
    }
}
