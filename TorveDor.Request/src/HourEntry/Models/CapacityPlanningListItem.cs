/*
 * One capacity-planning row for display, built by the hour-entry repository from a
 * CapacityPlanningListItemData row for the overdue and weekly capacity lists.
 */
using System;

namespace TorveDor.Request.HourEntry.Models
{
    public class CapacityPlanningListItem
    {
        public System.Guid RequestId { get; set; }
        public int RequestNumber { get; set; }
        public string Description { get; set; }
        public int Status { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public Guid? AccountId { get; set; }
        public string ProjectId { get; set; }
        public Guid? WBSLine { get; set; }
        public string Activity { get; set; }
        public string DeliverableCode { get; set; }
        public string AccountName { get; set; }
        public string ProjectName { get; set; }
        /// <summary>
        /// Remaining, planned and realized hours are copied as received; none of them is derived
        /// from the others.
        /// </summary>
        public float RemainingHours { get; set; }
        public float PlannedHours { get; set; }
        public float RealizedHours { get; set; }
    }
}
