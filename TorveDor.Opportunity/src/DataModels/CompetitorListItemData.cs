/*
 * Account row of the OpportunityAccount query, mapped to CompetitorListItem by GetCompetitorList.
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
