namespace TorveDor.Project.DataSources
{
    using CyveTix.App.Controls.ViewModels;

    /// <summary>
    /// The project settings data source interface
    /// </summary>
    public interface IProjectSettingsDataSource
    {
        /// <summary>
        /// Gets or sets the project list filters
        /// </summary>
        FilterSettings ProjectListFilters { get; set; }
    }
}
