/*
 * Fetches pages of documents linked to an opportunity from the Document endpoint of the entity
 * REST service, either as a plain list or filtered by a substring of the subject, and maps them to
 * DocumentListItem models. The first-page methods start a fresh query. The Next variants resend
 * the continuation token left by the previous call, and they return an empty list when no token is
 * held. Both paths build an EndpointBuilder with the same status and opportunity filters and the
 * same select list, then call ISynergyDataSource.GetListAsync. They copy the data source's
 * SkipToken into the one shared field before converting the rows.
 */
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Repositories;
using TorveDor.Document.DataModels;
using TorveDor.Document.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorveDor.Opportunity.Repositories
{
    class CRMDocumentsRepository : BaseRepository, ICRMDocumentsRepository
    {
        /// <summary>
        /// Continuation token from the last fetch of either the list path or the search path.
        /// Because it is shared, a Next call continues whichever query ran most recently on this
        /// instance. Null or empty means there is no further page.
        /// </summary>
        private string _skipToken;
        private readonly ISynergyDataSource _synergyDataSource;

        public CRMDocumentsRepository(ISynergyDataSource synergyDataSource)
        {
            _synergyDataSource = synergyDataSource;
        }

        public async Task<List<DocumentListItem>> GetOpportunityDocumentsAsync(int opportunityId)
        {
            return await GetOpportunityDocuments(opportunityId, false, false);
        }

        public async Task<List<DocumentListItem>> GetNextOpportunityDocumentsAsync(int opportunityId)
        {
            // Without a stored token there is no following page, so an empty list is returned and
            // the service is not called.
            if (string.IsNullOrEmpty(_skipToken))
                return new List<DocumentListItem>();
            return await GetOpportunityDocuments(opportunityId, true, false);
        }

        public async Task<List<DocumentListItem>> SearchOpportunityDocumentsAsync(string query, int opportunityId)
        {
            return await SearchOpportunityDocumentsAsync(query, opportunityId, false);
        }

        public async Task<List<DocumentListItem>> SearchNextOpportunityDocumentsAsync(string query, int opportunityId)
        {
            if (string.IsNullOrEmpty(_skipToken))
                return new List<DocumentListItem>();
            return await SearchOpportunityDocumentsAsync(query, opportunityId, true);
        }

        private async Task<List<DocumentListItem>> GetOpportunityDocuments(
            int opportunityId,
            bool getNext,
            bool showFirstOnly = false)
        {
            // Returns at most 20 documents (1 when showFirstOnly), newest CreatedDate first,
            // excluding Status 100. On a first-page request SkipToken is set to empty so that a
            // token left over from an earlier call is not sent.
            var endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/Document")
            {
                Filters = new List<IFilter>
                {
                    new IntegerFilter("", "ne", "Status", 100),
                    new IntegerFilter("and", "OpportunityID", opportunityId)
                },
                Top = showFirstOnly ? 1 : 20,
                Select = new List<string>
                {
                    "ID",
                    "Subject",
                    "ModifiedDate",
                    "TypeName",
                    "AttachmentCount",
                    "IsEmail",
                    "CreatedDate"
                },
                OrderBy = "CreatedDate desc",
                SkipToken = getNext ? _skipToken : string.Empty
            };

            var documentListData =
                await
                    _synergyDataSource.GetListAsync<DocumentListItemData>(endpointBuilder.Build(),
                        CancellationTokenSource.Token);

            // Overwritten after every fetch, first pages included, so loading a new first page
            // restarts the paging.
            _skipToken = _synergyDataSource.SkipToken;

            return ConvertToDocumentListFromData(documentListData);
        }

        private async Task<List<DocumentListItem>> SearchOpportunityDocumentsAsync(string query, int opportunityId,
            bool getNext)
        {
            // query must not be null, because Replace is called on it first. Single quotes are
            // doubled so the text stays inside the quoted literal of the substringof expression,
            // and the result is then URI-escaped for the URL. For example, big deal becomes
            // big%20deal.
            query = Uri.EscapeDataString(query.Replace("'", "''"));

            // Unlike the plain list, no OrderBy is set, so results come in whatever order the
            // service returns them.
            var endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/Document")
            {
                Top = 20,
                Select = new List<string>
                {
                    "ID",
                    "Subject",
                    "ModifiedDate",
                    "TypeName",
                    "AttachmentCount",
                    "IsEmail",
                    "CreatedDate"
                },
                Filters = new List<IFilter>
                {
                     new IntegerFilter("", "ne", "Status", 100),
                    new IntegerFilter("and", "OpportunityID", opportunityId),
                    new BoolFilter("and", "substringof('" + query + "', Subject)", true)
                },
                SkipToken = getNext ? _skipToken : string.Empty
            };

            var documentListData =
                await
                    _synergyDataSource.GetListAsync<DocumentListItemData>(endpointBuilder.Build(),
                        CancellationTokenSource.Token);

            _skipToken = _synergyDataSource.SkipToken;

            return ConvertToDocumentListFromData(documentListData);
        }

        /// <summary>
        /// Returns an empty list rather than null when the data source yields null, and copies each
        /// field one to one.
        /// </summary>
        private List<DocumentListItem> ConvertToDocumentListFromData(List<DocumentListItemData> data)
        {
            var list = new List<DocumentListItem>();
            if (data != null)
            {
                foreach (var documentItem in data)
                {
                    var documentItemModel = new DocumentListItem
                    {
                        Id = documentItem.ID,
                        IsEmail = documentItem.IsEmail,
                        ModifiedDate = documentItem.ModifiedDate,
                        CreatedDate = documentItem.CreatedDate,
                        AttachmentCount = documentItem.AttachmentCount,
                        Subject = documentItem.Subject,
                        TypeName = documentItem.TypeName
                    };

                    list.Add(documentItemModel);
                }
            }

            return list;
        }
    }
}
