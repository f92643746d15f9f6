/*
 * Contract for reading, listing and updating opportunities on the server. Each Next method
 * continues the paging of the previous list or history call, so it follows a first-page call made
 * with the same sort option.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveTix.Synergy;
using TorveDor.Opportunity.Models;
using Opp = TorveDor.Opportunity.Models.Opportunity;

namespace TorveDor.Opportunity.Repositories
{
    public interface IOpportunityRepository
    {
        Task<List<CompetitorListItem>> GetCompetitorList(int id);

        Task<List<OpportunityListItem>> GetNextOpportunityList(string sortOption);

        Task<Opp> GetOpportunity(int id);

        Task<List<OpportunityListItem>> GetOpportunityList(string sortOption);

        Task<List<OpportunityListItem>> GetOpportunityHistory(string sortOption);

        Task<List<OpportunityListItem>> GetNextOpportunityHistory(string sortOption);

        Task<List<OpportunityListItem>> GetOpportunityListForAccount(Guid accountId, Helpers.Enums.OpportunityStatus groupBy);

        Task<List<OpportunityListItem>> GetOpportunityListForPerson(int personId, Helpers.Enums.OpportunityStatus groupBy);

        Task<List<ReasonLostListItem>> GetReasonsLost();

        Task UpdateOpportunity(Opp opportunity);

        /// <summary>
        /// Logs that a user opened an opportunity. It returns void, so callers have nothing to
        /// await.
        /// </summary>
        void RegisterOpportunityOpened(int id);
    }
}
