/*
 * List row shown to the user, built from OpportunityListItemData. A missing Amount becomes 0, and
 * two flags are computed from the current user and the request.
 */
using System;

namespace TorveDor.Opportunity.Models
{
    public class OpportunityListItem
    {
        public int? Id { get; set; }
        
        public string AccountName { get; set; }

        public string StageDescription { get; set; }

        public DateTime? EndDate { get; set; }

        public DateTime? FollowUpDate { get; set; }

        public DateTime? WonDate { get; set; }

        public DateTime? LostDate { get; set; }

        public string Description { get; set; }

        public double Amount { get; set; }

        public string Currency { get; set; }

        public string Status { get; set; }

        public int OwnerId { get; set; }

        public string OwnerFullName { get; set; }

        /// <summary>
        /// Guid.Empty, not null, when the row has no request.
        /// </summary>
        public Guid? RequestId { get; set; }

        /// <summary>
        /// True when OwnerId equals the signed-in user's resource ID.
        /// </summary>
        public bool IsMine { get; set; }

        public bool IsOpportunity { get; set; }
    }
}
