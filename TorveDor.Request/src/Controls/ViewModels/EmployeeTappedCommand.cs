/*
 * Delegate type for a handler that receives a tapped employee's integer id.
 */
namespace TorveDor.Request.Controls.ViewModels
{
    public delegate void EmployeeTappedCommand(int employeeId);
}
