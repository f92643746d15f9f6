/*
 * Declares an asynchronous repository contract for opportunity requests: paired fetch and search
 * list calls with Next variants that take no cursor, a log-request list, and a single Request
 * looked up by Guid.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveTix.Repositories;
using TorveDor.Request.Models;

namespace Calvetro.Synergy.Repositories
{
    public interface ISynergyRequestRepository : IBaseRepository
    {
        Task<List<RequestListItem>> GetOpportunityRequestsAsync(int opportunityId);
        Task<List<RequestListItem>> GetNextOpportunityRequestsAsync(int opportunityId);
        Task<List<RequestListItem>> SearchOpportunityRequestsAsync(string query, int opportunityId);
        Task<List<RequestListItem>> SearchNextOpportunityRequestsAsync(string query, int opportunityId);
        /// <summary>
        /// Unlike the other list calls, this one has no Next counterpart.
        /// </summary>
        Task<List<RequestListItem>> GetOpportunityLogRequests(int opportunityId);
        Task<TorveDor.Request.Models.Request> GetRequest(Guid requestId);
    }
}
