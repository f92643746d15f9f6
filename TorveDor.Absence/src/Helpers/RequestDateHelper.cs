using System;
using TorveDor.Request.Helpers;
using TorveDor.Request.Models;

namespace TorveDor.Absence.Helpers
{
    /// <summary>
    /// Reads the start and end of an absence from its date fields and their related time fields.
    /// </summary>
    public static class RequestDateHelper
    {
        public static DateTime? DateTimeFromRequestProperty(RequestProperty<DateTime?> property)
        {
            return property.DateTimeFromRequestProperty();
        }

        /// <summary>
        /// An absence is all day when neither date has a time of day: the all-day switch sets both
        /// times to midnight.
        /// </summary>
        public static bool IsAllDay(RequestProperty<DateTime?> startDate, RequestProperty<DateTime?> endDate)
        {
            return HasNoTime(startDate) && HasNoTime(endDate);
        }

        private static bool HasNoTime(RequestProperty<DateTime?> date)
        {
            return !(date?.RelatedProperty?.RawValue is DateTime time) || time.TimeOfDay == TimeSpan.Zero;
        }
    }
}
