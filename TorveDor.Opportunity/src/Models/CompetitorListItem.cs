/*
 * Competitor account of an opportunity, as returned by GetCompetitorList.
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
