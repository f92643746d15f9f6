namespace TorveDor.Project.ViewModels
{
    /// <summary>
    /// The popup in which chat picks a project to share.
    /// </summary>
    public interface IChatAddProjectViewModel
    {
    }
}
