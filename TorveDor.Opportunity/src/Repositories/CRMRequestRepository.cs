/*
 * Loads request lists tied to an opportunity from the RequestSearchList endpoint of the entity
 * REST service and maps the returned rows to RequestListItem models; single requests are handed to
 * the injected IRequestRepository. The list and search paths page through results with a
 * continuation token held in one field. A first-page call sends no token, a Next call sends the
 * stored token, and every such fetch replaces it with the data source's SkipToken. The log query
 * has no paging, asks for sales-cycle-related requests and sorts by creation date. Two converters
 * turn the two row shapes into list items, and each returns an empty list on null input.
 */
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Repositories;
using TorveDor.Request.DataModels;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorveDor.Opportunity.Repositories
{
    public class CRMRequestRepository : BaseRepository, ICRMRequestRepository
    {
        /// <summary>
        /// Shared by the list and search paths, so a Next call continues whichever of the two ran
        /// last. Null or empty tells the Next methods to return an empty list without calling the
        /// service.
        /// </summary>
        private string _skipToken;
        private readonly ISynergyDataSource _dataSource;
        private readonly IRequestRepository _requestRepository;

        public CRMRequestRepository(
            ISynergyDataSource dataSource,
            IRequestRepository requestRepository)
        {
            _dataSource = dataSource;
            _requestRepository = requestRepository;
        }

        public Task<TorveDor.Request.Models.Request> GetRequest(Guid requestId)
        {
            // Because of the null-conditional, this returns null instead of a task when no
            // IRequestRepository was injected.
            return _requestRepository?.GetRequest(requestId);
        }

        public async Task<List<RequestListItem>> GetOpportunityRequestsAsync(int opportunityId)
        {
            return await GetOpportunityRequests(opportunityId, false, false);
        }

        public async Task<List<RequestListItem>> GetNextOpportunityRequestsAsync(int opportunityId)
        {
            // No stored token means no further page, so an empty list is returned and the service
            // is not called.
            if (string.IsNullOrEmpty(_skipToken))
                return new List<RequestListItem>();
            return await GetOpportunityRequests(opportunityId, true, false);
        }

        public async Task<List<RequestListItem>> SearchOpportunityRequestsAsync(string query, int opportunityId)
        {
            return await SearchOpportunityRequests(query, opportunityId, false);
        }

        public async Task<List<RequestListItem>> SearchNextOpportunityRequestsAsync(string query, int opportunityId)
        {
            if (string.IsNullOrEmpty(_skipToken))
                return new List<RequestListItem>();
            return await SearchOpportunityRequests(query, opportunityId, true);
        }

        /// <summary>
        /// Fetches every matching row in one call, with no Top and no skip token, and leaves
        /// _skipToken untouched, so paging of the other lists is not disturbed.
        /// </summary>
        public async Task<List<RequestListItem>> GetOpportunityLogRequests(int opportunityId)
        {
            var endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/RequestSearchList")
            {
                Filters = new List<IFilter>
                {
                    new BoolFilter("SalesCycleProcessRelatedMode", true),
                    new StringFilter("and", "Entity", "Opportunity"),
                    new StringFilter("and", "Value", opportunityId.ToString()),
                },
                OrderBy = "CreatedDate"
            };

            var data =
                await _dataSource.GetListAsync<RequestSearchListItemData>(endpointBuilder.Build(),
                    CancellationTokenSource.Token);

            // showDateCreated is true here, so each item's SortDate is its CreatedDate, which
            // matches the OrderBy above.
            return ConvertToRequestListFromSearchData(data, 2, true);
        }

        private async Task<List<RequestListItem>> SearchOpportunityRequests(string query, int opportunityId, bool isNext)
        {
            // query must not be null. Doubling single quotes keeps the text inside the quoted
            // substringof literal, and the escaping makes it fit in the URL.
            query = Uri.EscapeDataString(query.Replace("'", "''"));

            // Page size is 20 and no OrderBy is set. The first filter has no conjunction because
            // it opens the expression, and the rest are joined with and.
            var endpointBuilder =
                new EndpointBuilder("/services/calvetro.entity.rest.svc/RequestSearchList")
                {
                    Top = 20,
                    Select = new List<string>
                        {
                            "ID", // 0
                            "RequestTypeDescription", // 1
                            "Status",
                            "StatusDescription",
                            "AccountName",
                            "ModifiedDate",
                            "Description",
                            "CurrentActorID",
                            "OpportunityID"
                        },
                    Filters = new List<IFilter>
                        {
                            new BoolFilter("substringof('" + query + "', Description)", true),
                            new BoolFilter("and", "IsSalesForecast", false),
                            new BoolFilter("and", "SalesCycleProcessRelatedMode", false),
                            new StringFilter("and", "Entity", "Opportunity"),
                            new StringFilter("and", "Value", opportunityId.ToString()),
                        }
                };

            // On a first page no SkipToken is assigned, so the builder's own default is used.
            if (isNext)
                endpointBuilder.SkipToken = _skipToken;

            var data =
                await
                    _dataSource.GetListAsync<RequestSearchListItemData>(endpointBuilder.Build(),
                        CancellationTokenSource.Token);

            _skipToken = _dataSource.SkipToken;

            // showDateCreated defaults to false, so SortDate stays at its default value for search
            // results.
            return ConvertToRequestListFromSearchData(data, 2);
        }

        private async Task<List<RequestListItem>> GetOpportunityRequests(
            int opportunityId,
            bool isNext,
            bool showFirstOnly = false)
        {
            // Returns up to 100 rows per page (1 when showFirstOnly), most recently modified
            // first, excluding sales forecast and sales-cycle-related requests.
            var endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/RequestSearchList")
            {
                Top = showFirstOnly ? 1 : 100,
                OrderBy = "ModifiedDate desc",
                Select = new List<string>
                    {
                        "ID", // 0
                        "RequestTypeDescription", // 1
                        "Status",
                        "StatusDescription",
                        "AccountName",
                        "ModifiedDate",
                        "StartDate",
                        "EndDate",
                        "Description",
                        "CurrentActorID",
                        "OpportunityID"
                    },
                Filters = new List<IFilter>
                    {
                        new BoolFilter("IsSalesForecast", false),
                        new BoolFilter("and", "SalesCycleProcessRelatedMode", false),
                        new StringFilter("and", "Entity", "Opportunity"),
                        new StringFilter("and", "Value", opportunityId.ToString()),
                    }
            };

            if (isNext)
                endpointBuilder.SkipToken = _skipToken;

            var data =
                await
                    _dataSource.GetListAsync<RequestListItemData>(endpointBuilder.Build(),
                        CancellationTokenSource.Token);

            _skipToken = _dataSource.SkipToken;

            // ByEditDate makes SortDate equal ModifiedDate, consistent with the OrderBy.
            // careAboutUnread is left false, so every item is marked read.
            return ConvertToRequestListFromData(data, SortingOption.ByEditDate,
                2);
        }

        /// <summary>
        /// Public and static, so it can be called without an instance. statusIdForRejected is
        /// copied unchanged onto every item.
        /// </summary>
        public static List<RequestListItem> ConvertToRequestListFromData(
            List<RequestListItemData> data,
            SortingOption sortingOption,
            int statusIdForRejected,
            bool careAboutUnread = false)
        {
            var list = new List<RequestListItem>();
            if (data != null)
            {
                foreach (var requestListItemData in data)
                {
                    var requestItem = new RequestListItem();

                    requestItem.RequestId = requestListItemData.ID;
                    // When unread state is not wanted, every item is forced to read.
                    if (careAboutUnread)
                    {
                        requestItem.IsRead = requestListItemData.IsRead;
                    }
                    else
                    {
                        requestItem.IsRead = true;
                    }
                    requestItem.Description = requestListItemData.Description;
                    // A non-zero Action takes precedence over Status. Action 5 with Status 2 gives
                    // StatusId 5, while Action 0 with Status 2 gives 2.
                    if (requestListItemData.Action != 0)
                        requestItem.StatusId = requestListItemData.Action;
                    else
                        requestItem.StatusId = requestListItemData.Status;
                    // The status text falls back from ActionDescription to StatusDescription. If
                    // the chosen text is still null, empty or whitespace, StatusTypeDescription is
                    // used, so a whitespace-only ActionDescription is replaced as well.
                    if (!string.IsNullOrEmpty(requestListItemData.ActionDescription))
                    {
                        requestItem.Status = requestListItemData.ActionDescription;
                    }
                    else if (!string.IsNullOrEmpty(requestListItemData.StatusDescription))
                    {
                        requestItem.Status = requestListItemData.StatusDescription;
                    }
                    if (String.IsNullOrWhiteSpace(requestItem.Status))
                    {
                        requestItem.Status = requestListItemData.StatusTypeDescription;
                    }
                    // A null amount and null actor IDs become 0.
                    requestItem.Amount = requestListItemData.Amount ?? 0;
                    requestItem.CurrencyCode = requestListItemData.CurrencyCode;
                    requestItem.RequestType = requestListItemData.RequestTypeDescription;
                    requestItem.LastActorId = requestListItemData.LastActorID ?? 0;
                    requestItem.CurrentActorId = requestListItemData.CurrentActorId ?? 0;
                    requestItem.AccountName = requestListItemData.AccountName;
                    requestItem.ModifiedDate = requestListItemData.ModifiedDate;
                    requestItem.StartDate = requestListItemData.StartDate;
                    requestItem.EndDate = requestListItemData.EndDate;

                    // The switch runs once per item, so an unrecognised sortingOption throws only
                    // when data has at least one row. Null or empty data simply returns an empty
                    // list.
                    switch (sortingOption)
                    {
                        case SortingOption.ByEditDate:
                            requestItem.SortDate = requestListItemData.ModifiedDate;
                            break;
                        case SortingOption.ByStartDate:
                            requestItem.SortDate = requestListItemData.StartDate;
                            break;
                        case SortingOption.ByEndDate:
                            requestItem.SortDate = requestListItemData.EndDate;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(sortingOption), sortingOption, null);
                    }

                    requestItem.StatusIdForRejected = statusIdForRejected;
                    requestItem.Project = requestListItemData.ProjectDescription;
                    requestItem.IsAppointment = requestListItemData.IsAppointment;
                    requestItem.IsSalesForecast = requestListItemData.IsSalesForecast;
                    requestItem.IsSalesCycleProcessRelated = requestListItemData.IsSalesCycleProcessRelated;
                    
                    list.Add(requestItem);
                }
            }

            return list;
        }

        /// <summary>
        /// Maps search rows, which carry fewer fields. StartDate, EndDate, Amount and similar
        /// members keep their defaults, and IsRead is always true.
        /// </summary>
        protected List<RequestListItem> ConvertToRequestListFromSearchData(List<RequestSearchListItemData> data,
            int statusIdForRejected, bool showDateCreated = false)
        {
            var list = new List<RequestListItem>();
            if (data != null)
            {
                foreach (var requestListItemData in data)
                {
                    var requestItem = new RequestListItem();

                    requestItem.RequestId = requestListItemData.ID;
                    requestItem.Description = requestListItemData.Description;
                    requestItem.StatusId = requestListItemData.Status;
                    requestItem.RequestType = requestListItemData.RequestTypeDescription;
                    requestItem.ModifiedDate = requestListItemData.ModifiedDate;
                    requestItem.Status = requestListItemData.StatusDescription;
                    // A null CurrentActorID leaves CurrentActorId at the model's default.
                    if (requestListItemData.CurrentActorID.HasValue)
                        requestItem.CurrentActorId = requestListItemData.CurrentActorID.Value;

                    requestItem.StatusIdForRejected = statusIdForRejected;

                    if (showDateCreated)
                        requestItem.SortDate = requestListItemData.CreatedDate;

                    requestItem.IsRead = true;

                    list.Add(requestItem);
                }
            }

            return list;
        }
    }
}
