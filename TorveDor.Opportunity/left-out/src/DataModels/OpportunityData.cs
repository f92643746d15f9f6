/*
 * Raw record returned by the Opportunity endpoint in GetOpportunity. ConvertToOpportunityFromData
 * copies every property one to one into the Opportunity model, so a field added here reaches
 * callers only once that copy is extended too.
 */
using System;
using CyveTix.Helpers;

namespace TorveDor.Opportunity.DataModels
{
    public class OpportunityData
    {
        public int ID { get; set; }

        public string StageDescription { get; set; }

        public string Description { get; set; }

        public DateTime? PlannedEndDate { get; set; }

        public string Currency { get; set; }

        public float PlannedAmountFC { get; set; }

        /// <summary>
        /// Kept as a string here and in the model, unlike the Guid used for account IDs in the
        /// competitor and list queries.
        /// </summary>
        public string AccountID { get; set; }

        public string AccountName { get; set; }

        public string AccountType { get; set; }

        public string Owner { get; set; }

        public string DealStatus { get; set; }

        public string Remarks { get; set; }

        public DateTime? DealLostDate { get; set; }

        public DateTime? DealWonDate { get; set; }

        public DateTime? FollowUpDate { get; set; }

        public string ActiveRequestID { get; set; }

        public string LostReason { get; set; }

        public string LostReasonDescription { get; set; }

        public string LostTo { get; set; }

        public string LostToName { get; set; }

    }
}
