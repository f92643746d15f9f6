/*
 * Settings contract for survey filtering, plus the constant keys and numeric option values used in
 * those filter settings.
 */
using System.Collections.Generic;
using CyveTix.App.Controls.ViewModels;
using Xamarin.Forms;

namespace TorveDor.Survey.DataSources
{
    public interface ISurveySettingsDataSource
    {
        FilterSettings SurveyPreferences { get; set; }
        bool UseGrouped { get; }
        List<int> FreeFieldNumbers { get; set; }
    }

    public static class FilterConstants
    {
        public const string GroupFilterSetting = "Group";
        public const string IncludeCompletedSetting = "IncludeCompleted";
        public const string CellStyleSetting = "CellStyle";

        /// <summary>
        /// Each pair uses 0 for its first option and 1 for its second, so GroupedYes is 0, not 1.
        /// </summary>
        public const int GroupedYes = 0;
        public const int GroupedNo = 1;
        public const int IncludeCompleted = 0;
        public const int ExcludeCompleted = 1;
        public const int CellsSimple = 0;
        public const int CellExtended = 1;
    }
}
