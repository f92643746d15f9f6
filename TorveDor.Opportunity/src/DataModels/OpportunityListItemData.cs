/*
 * Row of the OpportunityList endpoint as received, before ConvertToOpportunityListFromData renames
 * fields and derives IsMine, IsOpportunity and a non-null Amount.
 */
using System;

namespace TorveDor.Opportunity.DataModels
{
    public class OpportunityListItemData
    {
        public int? OpportunityID { get; set; }

        public string AccountName { get; set; }

        public string StageDescription { get; set; }

        public DateTime? PlannedEndDate { get; set; }

        public DateTime? FollowUpDate { get; set; }

        public DateTime? DealWonDate { get; set; }

        public DateTime? DealLostDate { get; set; }

        public string Description { get; set; }

        public double? Amount { get; set; }

        public string CurrencyCode { get; set; }

        public string DealStatus { get; set; }

        public int OwnerID { get; set; }

        public string OwnerName { get; set; }

        /// <summary>
        /// Text form of a request Guid. Null marks the row as an opportunity, which sets
        /// IsOpportunity to true.
        /// </summary>
        public string RequestID { get; set; }
    }
}
