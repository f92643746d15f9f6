using System;
using TorveDor.Request.Models;

namespace TorveDor.Request.Helpers
{
    public static class RequestPropertyExtensions
    {
        /// <summary>
        /// The date of a date field with the time of its related time field, when it has one.
        /// </summary>
        public static DateTime? DateTimeFromRequestProperty(this RequestProperty<DateTime?> property)
        {
            var date = property?.Value;
            if (date == null)
            {
                return null;
            }

            return property.RelatedProperty?.RawValue is DateTime time ? date.Value.Date + time.TimeOfDay : date;
        }
    }
}
