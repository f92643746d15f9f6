/*
 * Scheduled, planned and realized hour totals for a period, one for each row of the
 * PSAScheduleHours entity list.
 */
using System;

namespace TorveDor.Request.HourEntry.Models
{
    public class ScheduleHoursListItem
    {
        public double TotalSchedule { get; set; }
        public double TotalPlanned { get; set; }
        public double TotalRealized { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }
}
