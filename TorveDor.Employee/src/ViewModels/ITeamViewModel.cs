namespace TorveDor.Employee.ViewModels
{
    /// <summary>
    /// The team screen: a person's manager over their subordinates or team members.
    /// </summary>
    public interface ITeamViewModel
    {
    }
}
