/*
 * One lost reason from the OpportunityReason query, copied into ReasonLostListItem.
 */
namespace TorveDor.Opportunity.DataModels
{
    public class ReasonListItemData
    {
        public string Code { get; set; }

        public string Description { get; set; }
    }
}
