using System;

namespace TorveDor.Request.HourEntry.Models
{
    /// <summary>
    /// The fields of a capacity planning request, by the names the server gives them.
    /// </summary>
    public class CapacityRequest
    {
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public Guid? DocumentID { get; set; }
        public double? DurationInHour { get; set; }
        public string Description { get; set; }
        public Guid? GuidFreeField3 { get; set; }
        public Guid? AccountID { get; set; }
        public int? ResourceID { get; set; }
        public string ItemCode { get; set; }
        public string DeliverableCode { get; set; }
        public Guid? WBSLine { get; set; }
        public string ProjectNumber { get; set; }
        public bool Attachments { get; set; }
    }
}
