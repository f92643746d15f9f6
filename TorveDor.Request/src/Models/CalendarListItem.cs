/*
 * Holds one calendar list entry: description, account, optional start and end dates, an id kept as
 * text, link rights, an optional overrideColor beside an integer type colour, and flags marking
 * the first and last day of a multi-day span.
 */
using System;
using Xamarin.Forms;

namespace TorveDor.Request.Models
{
    public class CalendarListItem
    {
        public string Description { get; set; }
        public string AccountName { get; set; }
        public Color? overrideColor { get; set; }
        public int RequestTypeColor { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public bool HasRightsToSeeTheLink { get; set; }
        public string Id { get; set; }
        public bool IsFirstOfMultiDay { get; set; }
        public bool IsLastOfMultiDay { get; set; }
    }
}
