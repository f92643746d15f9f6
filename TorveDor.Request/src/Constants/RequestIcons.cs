/*
 * Gives the request module's SVG icons fixed names that callers use to load icon streams.
 */
namespace TorveDor.Request.Constants
{
    /// <summary>
    /// Embedded resource names of the request module's SVG icons; they must match the assembly's
    /// resource paths.
    /// </summary>
    public class RequestIcons
    {
        /// <summary>
        /// Each value is the default namespace, then the folder path joined by dots, then the file
        /// name. Renaming or moving an SVG without updating its string here breaks the lookup. The
        /// fields are not readonly, so any caller can reassign them.
        /// </summary>
        public static string Request = "TorveDor.Request.Assets.Icons.Request.svg";
        public static string Inbox = "TorveDor.Request.Assets.Icons.Inbox.svg";
        public static string Calendar = "TorveDor.Request.Assets.Icons.Calendar.svg";
        public static string Account = "TorveDor.Request.Assets.Icons.Account.svg";
        public static string Paperplane = "TorveDor.Request.Assets.Icons.Paperplane.svg";
        public static string StartDate = "TorveDor.Request.Assets.Icons.StartDate.svg";
        public static string EndDate = "TorveDor.Request.Assets.Icons.EndDate.svg";
        public static string GoToDate = "TorveDor.Request.Assets.Icons.GoToDate.svg";
        public static string DayView = "TorveDor.Request.Assets.Icons.DayView.svg";
        public static string MonthView = "TorveDor.Request.Assets.Icons.MonthView.svg";
        public static string AgendaView = "TorveDor.Request.Assets.Icons.AgendaView.svg";
    }
}
