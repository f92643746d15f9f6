/*
 * Grouping that selects the deal-status filter in SetDealStatusQuery; Open is the monitor default.
 */
namespace TorveDor.Opportunity.Helpers
{
    public class Enums
    {
        public enum OpportunityStatus
        {
            Open,
            Won,
            Lost
        }
    }
}
