using System.Collections.Generic;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Models;
using CyveTix.DataSources.Interfaces;

namespace TorveDor.Survey.DataSources
{
    /// <summary>
    /// Keeps the survey list's filter choices and the server's free-field numbers in settings.
    /// </summary>
    public class SurveySettingsDataSource : ISurveySettingsDataSource
    {
        private const string SurveyPreferencesSettingName = "SurveyPreferencesSetting";
        private const string FreeFieldNumbersSettingName = "SurveyFreeFieldNumbers";
        private readonly ISettings _provider;

        public SurveySettingsDataSource(ISettings provider)
        {
            _provider = provider;
        }

        public FilterSettings SurveyPreferences
        {
            get => _provider.GetObject<FilterSettings>(SurveyPreferencesSettingName);
            set => _provider.SetObject(SurveyPreferencesSettingName, value);
        }

        /// <summary>
        /// Questions are shown per group unless the "Group" filter is set to No.
        /// </summary>
        public bool UseGrouped
        {
            get
            {
                var filters = SurveyPreferences?.SelectedFilters;
                return filters == null || !filters.TryGetValue(FilterConstants.GroupFilterSetting, out var value) || value == FilterConstants.GroupedYes;
            }
        }

        public List<int> FreeFieldNumbers
        {
            get => _provider.GetObject<List<int>>(FreeFieldNumbersSettingName);
            set => _provider.SetObject(FreeFieldNumbersSettingName, value);
        }
    }
}
