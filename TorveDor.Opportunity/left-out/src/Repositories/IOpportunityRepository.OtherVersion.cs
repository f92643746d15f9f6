using CyveTix.Repositories;
using TorveDor.Opportunity.Helpers.Enums;
using TorveDor.Opportunity.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorveDor.Opportunity.Repositories
{
    /// <summary>
    /// Interface based on the Opportunity DataSource
    /// </summary>
    public interface IOpportunityRepository : IBaseRepository
    {
        /// <summary>
        ///  Gets a list containing all Opportunities for the provided DataSource.
        /// </summary>
        Task<List<OpportunityListItem>> GetOpportunityListForAccount(Guid accountId, OpportunityStatus groupBy);

        /// <summary>
        /// Same as the account variant but keyed by a person id, with groupBy choosing which status
        /// group is returned.
        /// </summary>
        Task<List<OpportunityListItem>> GetOpportunityListForPerson(int personId, OpportunityStatus groupBy);

        /// <summary>
        /// Fetches the first page of opportunities in the given sort order; the sort option is
        /// passed as text.
        /// </summary>
        Task<List<OpportunityListItem>> GetOpportunityList(string sortOption);

        /// <summary>
        /// Fetches the following page; callers should pass the same sort option as the first call
        /// so pages line up.
        /// </summary>
        Task<List<OpportunityListItem>> GetNextOpportunityList(string sortOption);

        Task<List<OpportunityListItem>> GetOpportunityHistory(string sortOption);

        /// <summary>
        /// History paging follows the same rule: call GetOpportunityHistory first with the same
        /// sort option.
        /// </summary>
        Task<List<OpportunityListItem>> GetNextOpportunityHistory(string sortOption);

        Task<List<ReasonLostListItem>> GetReasonsLost();

        /// <summary>
        /// Competitors listed for the opportunity with this id.
        /// </summary>
        Task<List<CompetitorListItem>> GetCompetitorList(int id);
        /// <summary>
        ///  Gets an opportunity via the provided DataSource.
        /// </summary>
        Task<Models.Opportunity> GetOpportunity(int id);

        /// <summary>
        /// Save all opportunity changes to the server.
        /// </summary>
        Task UpdateOpportunity(Models.Opportunity opportunity);

        /// <summary>
        /// Synchronous and returns nothing, so callers get no completion or error signal from it.
        /// </summary>
        void RegisterOpportunityOpened(int id);
    }
}
