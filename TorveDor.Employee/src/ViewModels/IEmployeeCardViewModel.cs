namespace TorveDor.Employee.ViewModels
{
    /// <summary>
    /// The employee card: photo, contact actions and monitor of one employee.
    /// </summary>
    public interface IEmployeeCardViewModel
    {
    }
}
