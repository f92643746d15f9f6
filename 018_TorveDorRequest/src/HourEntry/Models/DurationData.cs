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

    }
}
