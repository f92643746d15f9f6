/*
 * Repository contract for opportunity lists, details, lost reasons, competitors and updates, with
 * IBaseRepository adding Cancel. Each Next method returns the page after the last paged call, and
 * an empty list once no further page exists.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TorveDor.Opportunity.Helpers;
using TorveDor.Opportunity.Models;
using CyveTix.Repositories;

namespace TorveDor.Opportunity.Repositories
{
    public interface IOpportunityRepository : IBaseRepository
    {
        Task<List<OpportunityListItem>> GetOpportunityListForAccount(Guid accountId, OpportunityStatus groupBy);

        Task<List<OpportunityListItem>> GetOpportunityListForPerson(int personId, OpportunityStatus groupBy);

        Task<List<OpportunityListItem>> GetOpportunityList(string sortOption);

        Task<List<OpportunityListItem>> GetNextOpportunityList(string sortOption);

        Task<List<OpportunityListItem>> GetOpportunityHistory(string sortOption);

        Task<List<OpportunityListItem>> GetNextOpportunityHistory(string sortOption);

        Task<List<ReasonLostListItem>> GetReasonsLost();

        Task<List<CompetitorListItem>> GetCompetitorList(int id);

        Task<Models.Opportunity> GetOpportunity(int id);

        Task UpdateOpportunity(Models.Opportunity opportunity);

        /// <summary>
        /// Returns void, so callers cannot await the log request.
        /// </summary>
        void RegisterOpportunityOpened(int id);
    }
}
