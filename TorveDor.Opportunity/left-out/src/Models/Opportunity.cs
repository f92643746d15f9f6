namespace TorveDor.Opportunity.Models
{
    using System;

    /// <summary>
    /// Opportunity record that the edit screen loads into its fields and then changes in place
    /// before it is sent to the repository.
    /// </summary>
    public class Opportunity
    {
        /// <summary>
        /// Reference to the BusinessCaseCode or OutgoingOrder.
        /// </summary>
        public string SAOrderId { get; set; }

        /// <summary>
        /// The OrderNumber of the BusinessCase or OutgoingOrder.
        /// (already rendered to be more user friendly)
        /// </summary>
        public string SAOrderDescription { get; set; }

        /// <summary>
        /// The target entity
        /// </summary>
        public ReferencedOrderEntityCode SAOrderKey { get; set; }

        public string OpportunityCode { get; set; }

        public string Description { get; set; }

        public int Status { get; set; }

        public string Remarks { get; set; }

        public DateTime CreatedAt { get; set; }

        public DateTime? PlannedEndDate { get; set; }

        public string CurrencyCode { get; set; }

        public float PlannedAmount { get; set; }

        /// <summary>
        /// Currency code that the amount cell shows next to PlannedAmountFC.
        /// </summary>
        public string Currency { get; set; }

        /// <summary>
        /// The edit screen shows and saves this amount, not PlannedAmount. It is stored as a float,
        /// so the double the editor holds is narrowed on save.
        /// </summary>
        public float PlannedAmountFC { get; set; }

        public DateTime? FollowUpDate { get; set; }

        public string FollowUpCode { get; set; }
    }
}
