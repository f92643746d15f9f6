namespace TorveDor.Employee.ViewModels
{
    /// <summary>
    /// The popup in which chat picks a colleague to share.
    /// </summary>
    public interface IChatAddEmployeeViewModel
    {
    }
}
