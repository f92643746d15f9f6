/*
 * Fetches the signed-in employee's documents from an OData-style REST endpoint, 20 at a time and
 * newest first, as three kinds of list: salary slips, other personal files, and personal files
 * whose subject contains a search text. Each public first-page method calls its private worker
 * with getNext false, and each Next method calls it with true, which sends the stored skip token.
 * Every worker builds the query, fetches through the Synergy data source, keeps that source's new
 * skip token and maps the rows into DocumentListItem objects. The three kinds share one skip
 * token, so a Next call continues whichever query ran last.
 */
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Repositories;
using CyveTix.Synergy.Interfaces;
using TorveDor.Document.DataModels;
using TorveDor.Document.Models;
using TorveDor.Document.Repositories;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Calvetro.SelfService.Repositories
{
    public class ESSDocumentRepository : BaseRepository, IESSDocumentRepository
    {
        #region Fields

        /// <summary>
        /// Continuation token from the most recent fetch of any kind; null or empty means no
        /// further page is known.
        /// </summary>
        private string _skipToken;
        private readonly ISynergyDataSource _synergyDataSource;
        private readonly IApplicationInfo _applicationInfo;

        #endregion Fields

        #region Constructors
        public ESSDocumentRepository(ISynergyDataSource synergyDataSource, IApplicationInfo applicationInfo)
        {
            _synergyDataSource = synergyDataSource;
            _applicationInfo = applicationInfo;
        }
        #endregion Constructors

        /// <summary>
        /// Fetches the first page; passing false sends an empty skip token, so paging restarts even
        /// when a token is stored.
        /// </summary>
        public async Task<List<DocumentListItem>> GetSalarySlips()
        {
            return await GetSalarySlips(false);
        }

        /// <summary>
        /// With no token stored, this returns an empty list.
        /// </summary>
        public async Task<List<DocumentListItem>> GetNextSalarySlips()
        {
            if (string.IsNullOrEmpty(_skipToken))
            {
                return new List<DocumentListItem>();
            }
            return await GetSalarySlips(true);
        }

        public async Task<List<DocumentListItem>> GetPersonalFiles()
        {
            return await GetPersonalFiles(false);
        }
        /// <summary>
        /// Returns an empty list without a request when no token is stored, for example after a
        /// last page that reported none.
        /// </summary>
        public async Task<List<DocumentListItem>> GetNextPersonalFiles()
        {
            if (string.IsNullOrEmpty(_skipToken))
            {
                return new List<DocumentListItem>();
            }
            return await GetPersonalFiles(true);
        }

        public Task<List<DocumentListItem>> SearchPersonalFiles(string searchQuery)
        {
            return SearchPersonalFiles(searchQuery, false);
        }
        /// <summary>
        /// Task.FromResult is used because this method is not async; with no stored token the
        /// search is not sent.
        /// </summary>
        public Task<List<DocumentListItem>> SearchNextPersonalFiles(string searchQuery)
        {
            if (string.IsNullOrEmpty(_skipToken))
            {
                return Task.FromResult(new List<DocumentListItem>());
            }
            return SearchPersonalFiles(searchQuery, true);
        }

        /// <summary>
        /// Shares its query shape with the personal-file worker: both use the same user, Status,
        /// SecurityLevel, columns, page size and order. Only the Type filter differs: this one
        /// matches Type 4, while the personal-file queries put "ne" on it.
        /// </summary>
        async Task<List<DocumentListItem>> GetSalarySlips(bool getNext)
        {
            // Limits results to the current user's own documents through their ResourceId.
            var employeeId = _applicationInfo.UserInfo.ResourceId;
            var endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/Document")
            {
                Filters = new List<IFilter>
                {
                    new IntegerFilter("", "ne", "Status", 100),
                    new IntegerFilter("and","PersonID", employeeId),
                    new IntegerFilter("and","Type", 4),
                    new IntegerFilter("and","SecurityLevel", 100)
                },
                Top = 20,
                Select = new List<string>{
                    "ID", "Subject",
                    "ModifiedDate", "TypeName",
                    "AttachmentCount", "IsEmail", "CreatedDate" },
                OrderBy = "CreatedDate desc",
                SkipToken = getNext ? _skipToken : (string.Empty)
            };
            // Uses the cancellation token from the base class's CancellationTokenSource, so
            // cancelling it also stops this request.
            var listData = await _synergyDataSource.GetListAsync<DocumentListItemData>(endpointBuilder.Build(), CancellationTokenSource.Token);
            // Read right after the fetch, because the data source exposes the token only as a
            // property. It replaces any token stored by an earlier call, whatever its kind.
            _skipToken = _synergyDataSource.SkipToken;
            return ConvertToDocumentListFromData(listData);
        }

        /// <summary>
        /// Copies only the selected columns; a null result becomes an empty list, so callers never
        /// get null.
        /// </summary>
        List<DocumentListItem> ConvertToDocumentListFromData(List<DocumentListItemData> data)
        {
            List<DocumentListItem> documentListItems = new List<DocumentListItem>();
            if (data != null)
            {
                foreach (DocumentListItemData item in data)
                {
                    documentListItems.Add(new DocumentListItem()
                    {
                        Id = item.ID,
                        IsEmail = item.IsEmail,
                        ModifiedDate = item.ModifiedDate,
                        CreatedDate = item.CreatedDate,
                        AttachmentCount = item.AttachmentCount,
                        Subject = item.Subject,
                        TypeName = item.TypeName
                    });
                }
            }
            return documentListItems;
        }

        async Task<List<DocumentListItem>> GetPersonalFiles(bool getNext)
        {
            var employeeId = _applicationInfo.UserInfo.ResourceId;
            var endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/Document")
            {
                Filters = new List<IFilter>
                {
                    new IntegerFilter("", "ne", "Status", 100),
                    new IntegerFilter("and","PersonID", employeeId),
                    new IntegerFilter("and","ne","Type", 4),
                    new IntegerFilter("and","SecurityLevel", 100)
                },
                Top = 20,
                Select = new List<string>{
                    "ID", "Subject",
                    "ModifiedDate", "TypeName",
                    "AttachmentCount", "IsEmail", "CreatedDate" },
                OrderBy = "CreatedDate desc",
                SkipToken = getNext ? _skipToken : (string.Empty)
            };
            var listData = await _synergyDataSource.GetListAsync<DocumentListItemData>(endpointBuilder.Build(), CancellationTokenSource.Token);
            _skipToken = _synergyDataSource.SkipToken;
            return ConvertToDocumentListFromData(listData);
        }

        /// <summary>
        /// Adds a Subject substring filter to the personal-file query; query must not be null,
        /// since Replace is called on it.
        /// </summary>
        async Task<List<DocumentListItem>> SearchPersonalFiles(string query, bool getNext)
        {
            var employeeId = _applicationInfo.UserInfo.ResourceId;
            // Doubles each single quote so the text stays inside the quoted OData literal, then
            // URL-escapes the result. For example, O'Neil becomes O''Neil before escaping, and
            // "pay slip" becomes pay%20slip.
            query = Uri.EscapeDataString(query.Replace("'", "''"));
            var endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/Document")
            {
                Filters = new List<IFilter>
                {
                    new IntegerFilter("", "ne", "Status", 100),
                    new IntegerFilter("and","PersonID", employeeId),
                    new IntegerFilter("and","ne","Type", 4),
                    new IntegerFilter("and","SecurityLevel", 100),
                    new BoolFilter("and", $"substringof('{query}', Subject)", true),
                },
                Top = 20,
                Select = new List<string>{
                    "ID", "Subject",
                    "ModifiedDate", "TypeName",
                    "AttachmentCount", "IsEmail", "CreatedDate" },
                OrderBy = "CreatedDate desc",
                SkipToken = getNext ? _skipToken : (string.Empty)
            };
            // The token stored here belongs to this search, so the same query text must be passed
            // to SearchNextPersonalFiles for the next page to match.
            var listData = await _synergyDataSource.GetListAsync<DocumentListItemData>(endpointBuilder.Build(), CancellationTokenSource.Token);
            _skipToken = _synergyDataSource.SkipToken;
            return ConvertToDocumentListFromData(listData);
        }
    }
}
