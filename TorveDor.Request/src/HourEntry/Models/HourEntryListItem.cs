/*
 * One hour-entry row for display, built by the hour-entry repository from HourEntryListItemData
 * for the overdue, week overview and survey lists.
 */
using System;

namespace TorveDor.Request.HourEntry.Models
{
    public class HourEntryListItem
    {
        public Guid RequestID { get; set; }
        public Guid? AccountID { get; set; }
        public string AccountName { get; set; }
        public string Description { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int RequestNumber { get; set; }
        public int RequestType { get; set; }
        public string RequestTypeDescription { get; set; }
        public double Duration { get; set; }
        public int Status { get; set; }
        public int Section { get; set; }
        /// <summary>
        /// Set by the repository to true exactly when Section is 1.
        /// </summary>
        public bool IsNonProject { get; set; }
        public string ProjectName { get; set; }
        public string ProjectId { get; set; }
        public bool IsSplit { get; set; }
    }
}
