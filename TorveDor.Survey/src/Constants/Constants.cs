/*
 * Holds one shared string key named for survey week-list sorting.
 */
namespace TorveDor.Survey.Constants
{
    public class Constants
    {
        public const string SurveyWeeklistSortingKey = "SurveyWeeklistSorting";
    }
}
