/*
 * Row of the OpportunityReason query, copied field for field into ReasonLostListItem.
 */
namespace TorveDor.Opportunity.DataModels
{
    public class ReasonListItemData
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }
}
