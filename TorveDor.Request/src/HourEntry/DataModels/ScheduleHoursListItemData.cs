/*
 * Holds scheduled, planned and realized hour totals for an optional date range, stored as double
 * rather than float.
 */
using System;

namespace TorveDor.Request.HourEntry.DataModels
{
    public class ScheduleHoursListItemData
    {
        public double TotalSchedule { get; set; }
        public double TotalPlanned { get; set; }
        public double TotalRealized { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }
}
