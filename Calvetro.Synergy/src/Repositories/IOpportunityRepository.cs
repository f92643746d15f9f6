/*
 * Declares asynchronous opportunity data access: lists filtered by account or by person and
 * grouped by an OpportunityStatus, sorted lists and history each paired with a GetNext variant
 * taking the same sort option, lookup lists for lost reasons and competitors, and single-record
 * read and update.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveTix.Repositories;
using Calvetro.Synergy.Helpers.Enums;
using Calvetro.Synergy.Models;

namespace Calvetro.Synergy.Repositories
{
    public interface IOpportunityRepository: IBaseRepository
    {
        Task<List<OpportunityListItem>> GetOpportunityListForAccount(Guid accountId, OpportunityStatus groupBy);
        Task<List<OpportunityListItem>> GetOpportunityListForPerson(int personId, OpportunityStatus groupBy);
        Task<List<OpportunityListItem>> GetOpportunityList(string sortOption);
        Task<List<OpportunityListItem>> GetNextOpportunityList(string sortOption);
        Task<List<OpportunityListItem>> GetOpportunityHistory(string sortOption);
        Task<List<OpportunityListItem>> GetNextOpportunityHistory(string sortOption);
        Task<List<ReasonLostListItem>> GetReasonsLost();
        Task<List<CompetitorListItem>> GetCompetitorList(int id);
        Task<Opportunity> GetOpportunity(int id);
        Task UpdateOpportunity(Opportunity opportunity);
        /// <summary>
        /// Unlike the other members it returns void rather than a Task, so callers cannot await its
        /// completion.
        /// </summary>
        void RegisterOpportunityOpened(int id);
    }
}
