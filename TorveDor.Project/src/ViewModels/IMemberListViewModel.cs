namespace TorveDor.Project.ViewModels
{
    /// <summary>
    /// The members of one project, opened from the project card's Members tile.
    /// </summary>
    public interface IMemberListViewModel
    {
    }
}
