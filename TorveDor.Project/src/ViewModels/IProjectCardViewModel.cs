namespace TorveDor.Project.ViewModels
{
    /// <summary>
    /// The card of one project.
    /// </summary>
    public interface IProjectCardViewModel
    {
    }
}
