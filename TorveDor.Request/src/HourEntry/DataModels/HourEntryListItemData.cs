/*
 * Plain data holder for one hour entry list row: request identity, number, type code and type
 * text, description, optional dates, duration, status, section, and the account and project it
 * belongs to; it carries no logic.
 */
using System;

namespace TorveDor.Request.HourEntry.DataModels
{
    public class HourEntryListItemData
    {
        public Guid RequestID { get; set; }
        public Guid? AccountID { get; set; }
        public string AccountName { get; set; }
        public string Description { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int RequestNumber { get; set; }
        public int RequestType { get; set; }
        public string RequestTypeDesc { get; set; }
        public float Duration { get; set; }
        public int Status { get; set; }
        public int Section { get; set; }
        public string ProjectName { get; set; }
        public string ProjectID { get; set; }
    }
}
