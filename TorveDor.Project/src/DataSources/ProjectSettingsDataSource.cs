/*
 * Stores the project list filter choices as one object under a fixed key through the injected
 * ISettings provider.
 */
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Models;
using CyveTix.DataSources.Interfaces;


namespace TorveDor.Project.DataSources
{
    public class ProjectSettingsDataSource : IProjectSettingsDataSource
    {
        private readonly ISettings _provider;
        private const string ProjectListFilterPreferenceSettingName = "ProjectListFilterPreferenceSetting";

        public ProjectSettingsDataSource(ISettings provider)
        {
            this._provider = provider;
        }

        /// <summary>
        /// Each get asks the provider for the object under the key, and each set writes the whole
        /// object back under the same key.
        /// </summary>
        public FilterSettings ProjectListFilters
        {
            get => _provider.GetObject<FilterSettings>(ProjectListFilterPreferenceSettingName);
            set => _provider.SetObject(ProjectListFilterPreferenceSettingName, value);
        }
    }
}
