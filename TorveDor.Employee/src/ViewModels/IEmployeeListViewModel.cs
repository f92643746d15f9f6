namespace TorveDor.Employee.ViewModels
{
    /// <summary>
    /// The employee list screen, opened from the menu.
    /// </summary>
    public interface IEmployeeListViewModel
    {
    }
}
