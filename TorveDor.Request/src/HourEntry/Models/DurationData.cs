using System;
using TorveDor.Request.Models;

namespace TorveDor.Request.HourEntry.Models
{
    /// <summary>
    /// Planned, realized and invoiced request properties for a duration, together with the plain
    /// start and end dates.
    /// </summary>
    public class DurationData
    {
        public RequestProperty<DateTime?> StartDatePlanned { get; set; }
        public RequestProperty<DateTime?> EndDatePlanned { get; set; }
        public RequestProperty<DateTime?> StartDateRealized { get; set; }
        public RequestProperty<DateTime?> EndDateRealized { get; set; }
        public RequestProperty<double?> DurationPlanned { get; set; }
        public RequestProperty<double?> DurationRealized { get; set; }
        public RequestProperty<double?> DurationInvoiced { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// The period shown is the realized one once there is one, else the planned one; without
        /// an end it runs for the planned hours.
        /// </summary>
        public void SetPeriod()
        {
            StartDate = StartDateRealized?.Value ?? StartDatePlanned?.Value;
            EndDate = EndDateRealized?.Value ?? EndDatePlanned?.Value;
            if (EndDate == null && StartDate != null)
            {
                EndDate = StartDate.Value.AddHours(DurationRealized?.Value ?? DurationPlanned?.Value ?? 0);
            }
        }

    }
}
