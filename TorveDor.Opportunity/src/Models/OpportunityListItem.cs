/*
 * Opportunity row for display, produced by ConvertToOpportunityListFromData with Amount set to 0
 * when missing.
 */
using System;

namespace TorveDor.Opportunity.Models
{
    public class OpportunityListItem
    {
        public Int32? Id { get; set; }
        public string AccountName { get; set; }
        public string StageDescription { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime? FollowUpDate { get; set; }
        public DateTime? WonDate { get; set; }
        public DateTime? LostDate { get; set; }
        public string Description { get; set; }
        public Double Amount { get; set; }
        public string Currency { get; set; }
        public string Status { get; set; }
        public int OwnerId { get; set; }
        public string OwnerFullName { get; set; }
        /// <summary>
        /// Guid.Empty rather than null when there is no request; IsOpportunity marks the same case.
        /// </summary>
        public Guid? RequestId { get; set; }
        /// <summary>
        /// True when OwnerId equals the signed-in user's resource ID.
        /// </summary>
        public bool IsMine { get; set; }
        public bool IsOpportunity { get; set; }
    }
}
