/*
 * Declares an asynchronous repository contract, extending IBaseRepository, that returns
 * DocumentListItem lists for opportunity documents, salary slips and personal files. Each fetch or
 * search has a Next variant with the same arguments and no page or offset parameter, so callers
 * never pass where an earlier call stopped.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveTix.Repositories;
using TorveDor.Document.Models;

namespace Calvetro.Synergy.Repositories
{
    public interface ISynergyDocumentsRepository : IBaseRepository
    {
        Task<List<DocumentListItem>> GetOpportunityDocumentsAsync(int opportunityId);
        Task<List<DocumentListItem>> GetNextOpportunityDocumentsAsync(int opportunityId);
        Task<List<DocumentListItem>> SearchOpportunityDocumentsAsync(string query, int opportunityId);
        Task<List<DocumentListItem>> SearchNextOpportunityDocumentsAsync(string query, int opportunityId);
        /// <summary>
        /// These methods take no owner identifier, so the caller does not choose whose documents
        /// come back.
        /// </summary>
        Task<List<DocumentListItem>> GetSalarySlips();
        Task<List<DocumentListItem>> GetNextSalarySlips();
        Task<List<DocumentListItem>> GetPersonalFiles();
        Task<List<DocumentListItem>> GetNextPersonalFiles();
        Task<List<DocumentListItem>> SearchPersonalFiles(string searchQuery);
        Task<List<DocumentListItem>> SearchNextPersonalFiles(string searchQuery);
    }
}
