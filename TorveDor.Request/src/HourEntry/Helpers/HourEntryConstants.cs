/*
 * Groups string constants whose values, not their names, act as keys; HourEntryRequestLoader reads
 * SynergySettings with HourPlanningRequestType, so renaming a constant is harmless but changing
 * its value changes which setting is read.
 */
namespace TorveDor.Request.HourEntry.Helpers
{
    public class HourEntryConstants
    {
        public const string VacationRequestType = "VacationRequestType";
        public const string SickRequestType = "SickRequestType";
        public const string ViewHourDay = "ViewHourDay";
        public const string CapacityPlanningRequestType = "CapacityPlanningRequestType";
        /// <summary>
        /// The value lacks the word Key, so any code matching the literal must use
        /// PSAWeeklistSorting.
        /// </summary>
        public const string PSAWeeklistSortingKey = "PSAWeeklistSorting";
        public const string ShowWeekends = "ShowWeekends";
        public const string ShowProjectHours = "ShowProjectHours";
        public const string ShowNonProjectHours = "ShowNonProjectHours";
        public const string HourPlanningRequestType = "HourPlanningRequestType";
        public const string HourPlanningRequestDescription = "HourPlanningRequestTypeDescription";
        public const string TimesheetInterval = "TimesheetInterval";
        public const string TimesheetRequestTypeWeek = "TimesheetRequestTypeWeek";
        public const string NonProjectHoursRequestTypes = "NonProjectHoursRequestTypes";
    }
}
