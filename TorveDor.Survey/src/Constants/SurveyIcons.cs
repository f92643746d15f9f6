/*
 * Maps survey icon roles to SVG paths written in dotted, assembly-qualified resource-name form.
 * The fields are static but neither readonly nor const, so any code can reassign them at runtime,
 * and later readers then get the new path.
 */
namespace TorveDor.Survey.Constants
{
    public static class SurveyIcons
    {
        public static string Mandatory = "TorveDor.Survey.Assets.Icons.Mandatory.svg";
        public static string Remark = "TorveDor.Survey.Assets.Icons.Remark.svg";
        /// <summary>
        /// Workflow names the Request.svg file, so this field's name and its file name differ.
        /// </summary>
        public static string Workflow = "TorveDor.Survey.Assets.Icons.Request.svg";
        public static string Star = "TorveDor.Survey.Assets.Icons.Star.svg";
        public static string SignNow = "TorveDor.Survey.Assets.Icons.SignNow.svg";
        public static string Survey = "TorveDor.Survey.Assets.Icons.Survey.svg";
        public static string Details = "TorveDor.Survey.Assets.Icons.Details.svg";
        public static string SurveyOpen = "TorveDor.Survey.Assets.Icons.SurveyOpen.svg";
        public static string SurveyDone = "TorveDor.Survey.Assets.Icons.SurveyDone.svg";
        public static string SurveyInProgress = "TorveDor.Survey.Assets.Icons.SurveyInProgress.svg";
        public static string StartDate = "TorveDor.Survey.Assets.Icons.StartDate.svg";
        public static string EndDate = "TorveDor.Survey.Assets.Icons.EndDate.svg";
        public static string WeekView = "TorveDor.Survey.Assets.Icons.WeekView.svg";
        public static string DayView = "TorveDor.Survey.Assets.Icons.DayView.svg";
    }
}
