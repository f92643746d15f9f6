namespace TorveDor.Project.ViewModels
{
    /// <summary>
    /// The project list screen, opened from the menu or a project card's Children tile.
    /// </summary>
    public interface IProjectListViewModel
    {
    }
}
