/*
 * Holds one shared, reassignable static string key for the survey calendar-mode tooltip.
 */
namespace TorveDor.Survey.Constants
{
    public class SurveyTooltips
    {
        public static string SurveyCalendarModes = "SurveyCalendarModes";
    }
}
