namespace TorveDor.Project.ViewModels
{
    /// <summary>
    /// The popup in which the remarks of a project are shown.
    /// </summary>
    public interface IRemarksViewModel
    {
    }
}
