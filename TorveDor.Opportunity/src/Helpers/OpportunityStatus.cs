/*
 * Names three opportunity outcomes; Open comes first, so a default value is Open.
 */
namespace TorveDor.Opportunity.Helpers
{
    public enum OpportunityStatus
    {
        Open,
        Won,
        Lost
    }
}
