/*
 * Paths of the hour entry SVG icons, written as namespace-qualified resource names, the dotted
 * form .NET gives embedded resources from the assembly's default namespace and folder path.
 */
namespace TorveDor.Request.HourEntry.Helpers
{
    public static class HourEntryIcons
    {
        /// <summary>
        /// These are static fields, neither const nor readonly, so an assignment anywhere changes
        /// the path for every later reader; each value must match the embedded file's resource name
        /// exactly, including case, or it names no resource.
        /// </summary>
        public static string Weeklist = "TorveDor.Request.HourEntry.Assets.Icons.HourEntries.svg";
        public static string Overdue = "TorveDor.Request.HourEntry.Assets.Icons.Overdue.svg";
        public static string Document = "TorveDor.Request.HourEntry.Assets.Icons.Document.svg";
        public static string Project = "TorveDor.Request.HourEntry.Assets.Icons.Project.svg";
        public static string Account = "TorveDor.Request.HourEntry.Assets.Icons.Account.svg";
        public static string Mandatory  = "TorveDor.Request.HourEntry.Assets.Icons.Mandatory.svg";
        public static string WeekView  = "TorveDor.Request.HourEntry.Assets.Icons.WeekView.svg";
        public static string DayView  = "TorveDor.Request.HourEntry.Assets.Icons.DayView.svg";
        public static string TimeOff  = "TorveDor.Request.HourEntry.Assets.Icons.TimeOff.svg";
        public static string SickLeave  = "TorveDor.Request.HourEntry.Assets.Icons.SickLeave.svg";
        public static string EndSickLeave  = "TorveDor.Request.HourEntry.Assets.Icons.EndSickLeave.svg";
        public static string StartSickLeave  = "TorveDor.Request.HourEntry.Assets.Icons.StartSickLeave.svg";
        public static string StartTimeOff  = "TorveDor.Request.HourEntry.Assets.Icons.StartTimeOff.svg";
        public static string EndTimeOff  = "TorveDor.Request.HourEntry.Assets.Icons.EndTimeOff.svg";
        public static string Request = "TorveDor.Request.HourEntry.Assets.Icons.Request.svg";
    }
}
