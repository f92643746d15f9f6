namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The to-do list of service orders, grouped by day.
    /// </summary>
    public interface IToDoListViewModel
    {
    }
}
