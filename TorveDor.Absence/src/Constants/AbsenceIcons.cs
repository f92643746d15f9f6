/*
 * Gathers dotted paths to SVG icons under the Absence assets folder, one for time off, sick leave
 * and requests, and separate start and end markers for both kinds of absence.
 */
namespace TorveDor.Absence.Constants
{
    public static class AbsenceIcons
    {
        /// <summary>
        /// These are public static non-readonly fields, so any code can reassign a path at run
        /// time.
        /// </summary>
        public static string TimeOff = "TorveDor.Absence.Assets.Icons.TimeOff.svg";
        public static string SickLeave = "TorveDor.Absence.Assets.Icons.SickLeave.svg";

        public static string EndSickLeave = "TorveDor.Absence.Assets.Icons.EndSickLeave.svg";
        public static string StartSickLeave = "TorveDor.Absence.Assets.Icons.StartSickLeave.svg";

        public static string StartTimeOff = "TorveDor.Absence.Assets.Icons.StartTimeOff.svg";
        public static string EndTimeOff = "TorveDor.Absence.Assets.Icons.EndTimeOff.svg";

        public static string Request = "TorveDor.Absence.Assets.Icons.Request.svg";
    }
}
