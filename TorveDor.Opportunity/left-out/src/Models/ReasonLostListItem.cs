/*
 * Lost-reason option with its code and display text, loaded from the OpportunityReason query.
 */
namespace TorveDor.Opportunity.Models
{
    public class ReasonLostListItem
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }
}
