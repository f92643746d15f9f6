/*
 * Records for one month number whether its data was retrieved and when.
 */
using System;

namespace TorveDor.Request.ViewModels
{
    public class MonthData
    {
        public int Month { get; set; }
        public bool IsDataRetrieved { get; set; }
        public DateTime RetrievedDate { get; set; }
    }
}
