/*
 * Declares asynchronous document queries for an opportunity by integer id. There are plain and
 * search listings, and each has a Next counterpart with identical parameters.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveTix.Repositories;
using TorveDor.Document.Models;

namespace TorveDor.Opportunity.Repositories
{
    public interface ICRMDocumentsRepository : IBaseRepository
    {
        Task<List<DocumentListItem>> GetOpportunityDocumentsAsync(int opportunityId);

        Task<List<DocumentListItem>> GetNextOpportunityDocumentsAsync(int opportunityId);

        Task<List<DocumentListItem>> SearchOpportunityDocumentsAsync(string query, int opportunityId);

        Task<List<DocumentListItem>> SearchNextOpportunityDocumentsAsync(string query, int opportunityId);
    }
}
