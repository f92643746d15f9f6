/*
 * Editable opportunity record: GetOpportunity fills it from OpportunityData, and UpdateOpportunity
 * reads it back to build the merge body.
 */
using System;
using CyveTix.App.Models;
using CyveTix.Extensions;

namespace TorveDor.Opportunity.Models
{
    public class Opportunity
    {
        public int Id { get; set; }
        
        
        public string StageDescription { get; set; }
        public string Description { get; set; }
        public DateTime? PlannedEndDate { get; set; }
        public string Currency { get; set; }
        /// <summary>
        /// UpdateOpportunity sends this with a dot as the decimal separator whatever the current
        /// culture.
        /// </summary>
        public float PlannedAmountFC { get; set; }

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
        /// <summary>
        /// UpdateOpportunity writes the lost fields only when they are non-empty; null or empty
        /// values are left out of the body.
        /// </summary>
        public string LostReason { get; set; }
        public string LostReasonDescription { get; set; }
        public string LostTo { get; set; }
        public string LostToName { get; set; }
    }
}
