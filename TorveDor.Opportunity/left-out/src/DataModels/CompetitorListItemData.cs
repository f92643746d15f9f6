/*
 * Row returned by the OpportunityAccount query, which GetCompetitorList copies into
 * CompetitorListItem.
 */
using System;

namespace TorveDor.Opportunity.DataModels
{
    public class CompetitorListItemData
    {
        public Guid AccountID { get; set; }

        public string AccountName { get; set; }
    }
}
