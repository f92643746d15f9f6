/*
 * Carries one opportunity's data between the repository and the edit screen. The edit screen reads
 * and writes Description, Remarks, PlannedEndDate, FollowUpDate and PlannedAmountFC.
 */
using System;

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
        /// Single precision: the edit screen holds this value as a double? and narrows it back to
        /// float on save.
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

        public String LostReason { get; set; }
        public String LostReasonDescription { get; set; }
        public String LostTo { get; set; }
        public String LostToName { get; set; }     
    }
}
