/*
 * Declares asynchronous request queries for an opportunity by integer id: listing and search, each
 * with a same-signature Next counterpart, plus log requests and a single full request fetched by
 * Guid.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveTix.Repositories;
using TorveDor.Request.Models;

namespace TorveDor.Opportunity.Repositories
{
    public interface ICRMRequestRepository : IBaseRepository
    {
        Task<List<RequestListItem>> GetOpportunityRequestsAsync(int opportunityId);

        Task<List<RequestListItem>> GetNextOpportunityRequestsAsync(int opportunityId);

        Task<List<RequestListItem>> SearchOpportunityRequestsAsync(string query, int opportunityId);

        Task<List<RequestListItem>> SearchNextOpportunityRequestsAsync(string query, int opportunityId);

        Task<List<RequestListItem>> GetOpportunityLogRequests(int opportunityId);

        Task<TorveDor.Request.Models.Request> GetRequest(Guid requestId);
    }
}
