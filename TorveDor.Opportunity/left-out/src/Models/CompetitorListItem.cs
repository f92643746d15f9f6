/*
 * Competitor account shown for an opportunity, built from CompetitorListItemData by
 * GetCompetitorList.
 */
using System;

namespace TorveDor.Opportunity.Models
{
    public class CompetitorListItem
    {
        public Guid AccountId { get; set; }

        public string AccountName { get; set; }
    }
}
