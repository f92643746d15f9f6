/*
 * Calendar list entry with a request-type colour stored as an int, a string ID instead of a Guid,
 * and start and end dates that may each be null.
 */
using System;

namespace TorveDor.Request.DataModels
{
    public class CalendarListItemData
    {
        public string Description { get; set; }

        public String AccountName { get;  set; }

        public int RequestTypeColor { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public bool HasRightsToSeeTheLink { get; set; }

        public string ID { get; set; }
    }
}
