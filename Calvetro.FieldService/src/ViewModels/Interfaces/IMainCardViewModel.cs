namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The service order card of one job: its lines, remarks, configuration, photos and signing.
    /// </summary>
    public interface IMainCardViewModel
    {
    }
}
