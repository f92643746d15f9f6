/*
 * Keeps single requests and request lists behind the data source. A single request is posted as
 * JSON and converted by ConvertToRequestFromData, which yields null when the answer has no header.
 * A list is built as an EndpointBuilder filter chain and converted by
 * ConvertToRequestListFromData. Paged lists share the _skipToken field, so a "Next" method
 * continues whichever GetRequestList call ran last and must follow the first-page call of the same
 * list. A file goes up in two steps: an upload under a fresh message id, then a DocumentAttachment
 * post that links that id to a request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CyveTix.App.DataModels;
using CyveTix.App.Models;
using CyveTix.DataSources;
using CyveTix.DataSources.DataModels;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Repositories;
using CyveTix.Synergy.DataModels;
using CyveTix.Synergy.Interfaces;
using Newtonsoft.Json;
using TorveDor.Request.DataModels;
using TorveDor.Request.Helpers;
using TorveDor.Request.HourEntry.Helpers;
using TorveDor.Request.Models;
using Action = TorveDor.Request.Models.Action;
using IApplicationInfo = CyveTix.Synergy.Interfaces.IApplicationInfo;

namespace TorveDor.Request.Repositories
{
    /// <summary>
    /// Requests on the Synergy server. A request itself travels through the request flow service
    /// (/services/calvetro.requestflow.rest.svc/), as documents do through theirs: "RetrieveAll"
    /// and "OpenNew" read one, "Action" stores one or carries out a step (Name "Submit", "Draft",
    /// "Save" or the action's name, with the fields as InputMessage); each answers with
    /// RequestData. The lists read the RequestSearchList set, narrowed on the user's part in each
    /// request (the workflow: CurrentActorID, person: PersonID, creator: Creator); request types
    /// come from RequestTypeList and RecentlyUsedRequestTypeList, attachments from
    /// DocumentAttachment. Remarks and files are uploaded as binary messages.
    /// </summary>
    public class RequestRepository : BaseRepository, IRequestRepository
    {
        /// <summary>
        /// Prefix for every entity-set URL; set names and keys are appended to it directly.
        /// </summary>
        private const string EntityService = "/services/calvetro.entity.rest.svc/";
        /// <summary>
        /// Row limit for GetRecentRequests and for each page read by GetRequestList.
        /// </summary>
        private const int PageSize = 20;
        /// <summary>
        /// Default value for StatusIdForRejected on every converted list item; the conversion
        /// copies it and never compares against it.
        /// </summary>
        private const int RejectedStatus = 2;

        private readonly ISynergyDataSource _dataSource;
        private readonly IBinaryDataSource _binaryDataSource;
        private readonly IApplicationInfo _applicationInfo;
        /// <summary>
        /// Continuation token of the most recent page read by GetRequestList, whichever list that
        /// was. It is overwritten after every page, including with an empty value at the end of a
        /// list.
        /// </summary>
        private string _skipToken;

        public RequestRepository(ISynergyDataSource dataSource, IBinaryDataSource binaryDataSource, IApplicationInfo applicationInfo)
        {
            _dataSource = dataSource;
            _binaryDataSource = binaryDataSource;
            _applicationInfo = applicationInfo;
        }

        /// <summary>
        /// Read on every use, so the filters always carry the ResourceId of the current user info
        /// at call time.
        /// </summary>
        private int Me => _applicationInfo.UserInfo.ResourceId;

        #region Single requests

        public async Task<Models.Request> GetRequest(Guid requestId)
        {
            // The doubled braces are literal braces in the interpolated string. The Guid prints in
            // its default hyphenated form, giving {"InputMessage":{"RequestID":"<id>"}}.
            return await PostRequest("RetrieveAll", $"{{\"InputMessage\":{{\"RequestID\":\"{requestId}\"}}}}");
        }

        public async Task<Models.Request> GetNewRequest(int requestType)
        {
            // The request type travels as a quoted string, not as a JSON number.
            var request = await PostRequest("OpenNew", $"{{\"InputMessage\":{{\"RequestType\":\"{requestType}\"}}}}");
            if (request != null)
            {
                request.IsNew = true;
                // A server answer with an empty id gets a locally generated Guid, so a new request
                // always carries a non-empty RequestId.
                if (request.RequestId == Guid.Empty)
                {
                    request.RequestId = Guid.NewGuid();
                }
            }
            return request;
        }

        public Task<Models.Request> SubmitRequest(int requestType, IEnumerable<IRequestProperty> requestProperties)
        {
            // Submit and Draft identify the request by type, because there is no stored request
            // yet; Save and the actions identify it by its id.
            return PostRequest("Action", new RequestPost("Submit", requestType, requestProperties));
        }

        public Task<Models.Request> CreateDraftRequest(int requestType, IEnumerable<IRequestProperty> requestProperties)
        {
            return PostRequest("Action", new RequestPost("Draft", requestType, requestProperties));
        }

        public Task<Models.Request> SaveRequest(Guid requestId, IEnumerable<IRequestProperty> requestProperties)
        {
            return PostRequest("Action", new RequestPost("Save", requestId, requestProperties));
        }

        public Task<Models.Request> DoAction(Guid requestId, string action, string actionId, IEnumerable<IRequestProperty> requestProperties = null)
        {
            // A null actionId is sent as an empty string; a null property list is handed to
            // RequestPost as it is.
            return PostRequest("Action", new RequestPost(action, actionId ?? string.Empty, requestId, requestProperties));
        }

        public Task<Models.Request> SaveRemarksToRequest(Guid currentRequestId, IRequestProperty remarksProperty)
        {
            // The remarks property carries its message-id field as RelatedProperty, which
            // ConvertToRequestFromData set up. Saving both together keeps the stored message and
            // the remarks field in one save. The pattern match skips a missing related property.
            var properties = new List<IRequestProperty> { remarksProperty };
            if (remarksProperty.RelatedProperty is IRequestProperty related)
            {
                properties.Add(related);
            }
            return SaveRequest(currentRequestId, properties);
        }

        public async Task<bool> RemoveFromWorkflow(Guid requestId, Guid taskId)
        {
            // The task id is sent as the action id. True means the answer converted into a
            // request; an answer without a header gives false.
            return await DoAction(requestId, "RemoveFromWorkflow", taskId.ToString()) != null;
        }

        /// <summary>
        /// Fire and forget: async void returns to the caller at the first await, so the caller
        /// cannot wait for the log call or see its outcome.
        /// </summary>
        public async void RegisterRequestOpened(string id)
        {
            try
            {
                await _dataSource.SendBacoAppLogAsync("{ \"InputMessage\": { \"Entity\":\"Request\", \"Value\":\"" + id + "\"} }");
            }
            catch (Exception)
            {
                // Logging the visit never blocks opening the request.
            }
        }

        private Task<Models.Request> PostRequest(string endpoint, RequestPost post)
        {
            // Serialized with the default Newtonsoft settings, so the JSON property names follow
            // RequestPost's members.
            return PostRequest(endpoint, JsonConvert.SerializeObject(post));
        }

        private async Task<Models.Request> PostRequest(string endpoint, string body)
        {
            // Every flow call ends here. The endpoint name is relative and resolved by the data
            // source, and a null answer or a missing header gives null.
            var data = await _dataSource.RequestPostAsync<RequestData>(endpoint, body, CancellationTokenSource.Token);
            return ConvertToRequestFromData(data);
        }

        #endregion

        #region Lists

        public async Task<List<RequestListItem>> GetRecentRequests()
        {
            // Returns the 20 most recently modified requests in which the user is the person or
            // the current actor. The first filter has no conjunction because it opens the chain.
            var builder = new EndpointBuilder(EntityService + "RequestSearchList")
            {
                Top = PageSize,
                OrderBy = "ModifiedDate desc",
                Filters = new List<IFilter> { new IntegerFilter("PersonID", Me), new IntegerFilter("or", "CurrentActorID", Me) }
            };
            // Unread state comes from the server here because careAboutUnread is true.
            return ConvertToRequestListFromData(await GetList<RequestListItemData>(builder), SortingOption.ModifiedDate, RejectedStatus, true);
        }

        public async Task<RequestListItem> GetRequestByNumberString(string query)
        {
            // A null, blank or non-integer query returns null without calling the server. Example:
            // "  42 " trims to 42, while "42a" gives null.
            if (!int.TryParse(query?.Trim(), out var number))
            {
                return null;
            }

            // A single row by request number, with no involvement filter. Because careAboutUnread
            // is left false, the item always reports IsRead true.
            var builder = new EndpointBuilder(EntityService + "RequestSearchList")
            {
                Top = 1,
                Filters = new List<IFilter> { new IntegerFilter("RequestNumber", number) }
            };
            var data = await _dataSource.GetListAsync<RequestListItemData>(builder.Build(), CancellationTokenSource.Token);
            return ConvertToRequestListFromData(data, SortingOption.ModifiedDate, RejectedStatus).FirstOrDefault();
        }

        /// <summary>
        /// The workflow of the user: requests waiting for one of their actions, narrowed to the
        /// given types, to unread ones, to overdue ones (end date passed) or to one action.
        /// </summary>
        public async Task<List<RequestListItem>> GetInbox(SortingOption sortingOption, bool isDescending, List<int> requestTypes = null, bool onlyUnread = false, bool overDueOnly = false, int action = 0)
        {
            // Example: EndDate sorted descending becomes the OrderBy value "EndDate desc"; an
            // ascending sort adds no suffix.
            var builder = new EndpointBuilder(EntityService + "RequestSearchList")
            {
                OrderBy = OrderByField(sortingOption) + (isDescending ? " desc" : string.Empty),
                Filters = new List<IFilter> { new IntegerFilter("CurrentActorID", Me) }
            };

            if (requestTypes != null && requestTypes.Count > 0)
            {
                // The brackets keep the "or" between types inside one group. Types [3, 5] give the
                // chain CurrentActorID, "and" open bracket, RequestType 3, "or" RequestType 5,
                // close bracket. The conditions after the group then apply to every listed type.
                builder.Filters.Add(new OpenBracketFilter("and"));
                builder.Filters.AddRange(requestTypes.Select((type, i) => (IFilter)new IntegerFilter(i == 0 ? string.Empty : "or", "RequestType", type)));
                builder.Filters.Add(new CloseBracketFilter());
            }
            if (onlyUnread)
            {
                builder.Filters.Add(new BoolFilter("and", "IsRead", false));
            }
            if (overDueOnly)
            {
                // Overdue means an end date strictly before the local clock at the moment the
                // query is built.
                builder.Filters.Add(new DateFilter("and", "lt", "EndDate", DateTime.Now));
            }
            if (action != 0)
            {
                // Zero means no action filter; any other value must match the row's Action
                // exactly.
                builder.Filters.Add(new IntegerFilter("and", "Action", action));
            }

            var data = await _dataSource.GetListAsync<RequestListItemData>(builder.Build(), CancellationTokenSource.Token);
            return ConvertToRequestListFromData(data, sortingOption, RejectedStatus, true);
        }

        public async Task<int> GetUnreadCount()
        {
            // Only the ID column is selected. The count is the length of the list returned by one
            // call, and a null answer counts as 0.
            var builder = new EndpointBuilder(EntityService + "RequestSearchList")
            {
                Filters = new List<IFilter> { new IntegerFilter("CurrentActorID", Me), new BoolFilter("and", "IsRead", false) },
                Select = new List<string> { "ID" }
            };
            var data = await _dataSource.GetListAsync<RequestListItemData>(builder.Build(), CancellationTokenSource.Token);
            return data?.Count ?? 0;
        }

        public Task<List<RequestListItem>> GetRequestListForRequestType(int requestType, Involvement? involvement, string filterEntity = "", string filterValue = "")
        {
            // Each Get/Next pair takes the same arguments. The Next variant returns the following
            // page only if the last GetRequestList call left a continuation token.
            return GetRequestList(SortingOption.ModifiedDate, null, requestType, involvement, filterEntity, filterValue, false);
        }

        public Task<List<RequestListItem>> GetNextRequestListForRequestType(int requestType, Involvement? involvement, string filterEntity = "", string filterValue = "")
        {
            return GetRequestList(SortingOption.ModifiedDate, null, requestType, involvement, filterEntity, filterValue, true);
        }

        public Task<List<RequestListItem>> GetRequestListForEntity(SortingOption sortingOption, string filterEntity, string filterValue, Involvement? involvement)
        {
            return GetRequestList(sortingOption, null, null, involvement, filterEntity, filterValue, false);
        }

        public Task<List<RequestListItem>> GetNextRequestListForEntity(SortingOption sortingOption, string filterEntity, string filterValue, Involvement? involvement)
        {
            return GetRequestList(sortingOption, null, null, involvement, filterEntity, filterValue, true);
        }

        public Task<List<RequestListItem>> SearchRequests(string query, string filterEntity, string filterValue)
        {
            // A search has no involvement, so only the text, the entity and the value narrow it.
            return GetRequestList(SortingOption.ModifiedDate, query, null, null, filterEntity, filterValue, false);
        }

        public Task<List<RequestListItem>> SearchNextRequests(string query, string filterEntity, string filterValue)
        {
            return GetRequestList(SortingOption.ModifiedDate, query, null, null, filterEntity, filterValue, true);
        }

        public Task<List<RequestListItem>> GetOpportunityRequestsAsync(int opportunityId)
        {
            // The "Opportunity" entity makes Narrow compare OpportunityID as a string against the
            // number's text.
            return GetRequestList(SortingOption.ModifiedDate, null, null, null, "Opportunity", opportunityId.ToString(), false);
        }

        public Task<List<RequestListItem>> GetNextOpportunityRequestsAsync(int opportunityId)
        {
            return GetRequestList(SortingOption.ModifiedDate, null, null, null, "Opportunity", opportunityId.ToString(), true);
        }

        public Task<List<RequestListItem>> SearchOpportunityRequestsAsync(string query, int opportunityId)
        {
            return GetRequestList(SortingOption.ModifiedDate, query, null, null, "Opportunity", opportunityId.ToString(), false);
        }

        public Task<List<RequestListItem>> SearchNextOpportunityRequestsAsync(string query, int opportunityId)
        {
            return GetRequestList(SortingOption.ModifiedDate, query, null, null, "Opportunity", opportunityId.ToString(), true);
        }

        public async Task<List<RequestListItem>> GetOpportunityLogRequests(int opportunityId)
        {
            // Unlike the other opportunity lists, this one uses the generic Entity and Value pair
            // plus the sales-cycle mode flag. It is sorted oldest first by CreatedDate and is not
            // paged.
            var builder = new EndpointBuilder(EntityService + "RequestSearchList")
            {
                OrderBy = "CreatedDate",
                Filters = new List<IFilter>
                {
                    new BoolFilter("SalesCycleProcessRelatedMode", true),
                    new StringFilter("and", "Entity", "Opportunity"),
                    new StringFilter("and", "Value", opportunityId.ToString())
                }
            };
            var data = await _dataSource.GetListAsync<RequestListItemData>(builder.Build(), CancellationTokenSource.Token);
            // careAboutUnread is left false, so every log item reports IsRead true.
            return ConvertToRequestListFromData(data, SortingOption.CreatedDate, RejectedStatus);
        }

        /// <summary>
        /// One page of RequestSearchList; a "next" call continues the list of the call before it.
        /// </summary>
        private async Task<List<RequestListItem>> GetRequestList(SortingOption sortingOption, string query, int? requestType, Involvement? involvement, string filterEntity, string filterValue, bool isNext)
        {
            // A Next call with no recorded continuation returns an empty list without a server
            // call, so paging past the end is harmless.
            if (isNext && string.IsNullOrEmpty(_skipToken))
                return new List<RequestListItem>();
            // Every page is sorted descending on the chosen field. The continuation token is sent
            // only on a Next call, so a first-page call always starts the list over.
            var builder = new EndpointBuilder(EntityService + "RequestSearchList")
            {
                Top = PageSize,
                OrderBy = OrderByField(sortingOption) + " desc",
                SkipToken = isNext ? _skipToken : null
            };

            if (!string.IsNullOrWhiteSpace(query))
            {
                // Single quotes are doubled before URL escaping, so O'Neil becomes O''Neil inside
                // the quoted literal. The whole substringof expression is passed as the filter's
                // field, with the value true.
                builder.Filters.Add(new BoolFilter($"substringof('{Uri.EscapeDataString(query.Replace("'", "''"))}', Description)", true));
            }
            if (requestType.HasValue)
            {
                builder.Filters.Add(new IntegerFilter("and", "RequestType", requestType.Value));
            }
            // Involvement and entity conditions are appended after the search and type conditions,
            // each joined with "and".
            Narrow(builder, involvement, filterEntity, filterValue);

            var data = await _dataSource.GetListAsync<RequestListItemData>(builder.Build(), CancellationTokenSource.Token);
            // The token is taken from the data source right after this call. It is therefore only
            // meaningful if no other list call ran on that data source in between.
            _skipToken = _dataSource.SkipToken;
            return ConvertToRequestListFromData(data, sortingOption, RejectedStatus, true);
        }

        /// <summary>
        /// Narrows a request list to the user's part in the requests and to one entity: an
        /// account, an employee, a project or an opportunity.
        /// </summary>
        private void Narrow(EndpointBuilder builder, Involvement? involvement, string filterEntity, string filterValue)
        {
            // A null involvement, or one not listed, adds no condition.
            switch (involvement)
            {
                case Involvement.Person:
                    builder.Filters.Add(new IntegerFilter("and", "PersonID", Me));
                    break;
                case Involvement.Workflow:
                    builder.Filters.Add(new IntegerFilter("and", "CurrentActorID", Me));
                    break;
                case Involvement.Creator:
                    builder.Filters.Add(new IntegerFilter("and", "Creator", Me));
                    break;
            }

            // Both the entity and the value are needed; if either is missing, only the involvement
            // condition applies.
            if (string.IsNullOrEmpty(filterEntity) || string.IsNullOrEmpty(filterValue))
            {
                return;
            }

            switch (filterEntity)
            {
                case "Account":
                    // A Guid value is compared as a Guid; any other text is compared as a string.
                    // Example: "abc" gives a string filter on AccountID.
                    builder.Filters.Add(Guid.TryParse(filterValue, out var accountId) ? new GuidFilter("and", "AccountID", accountId) : (IFilter)new StringFilter("and", "AccountID", filterValue));
                    break;
                case "Resource":
                case "Employee":
                    // Resource and Employee both filter on PersonID. Example: "17" gives an
                    // integer filter, while "x17" gives a string filter.
                    builder.Filters.Add(int.TryParse(filterValue, out var personId) ? new IntegerFilter("and", "PersonID", personId) : (IFilter)new StringFilter("and", "PersonID", filterValue));
                    break;
                case "Project":
                    builder.Filters.Add(new StringFilter("and", "ProjectNumber", filterValue));
                    break;
                case "Opportunity":
                    builder.Filters.Add(new StringFilter("and", "OpportunityID", filterValue));
                    break;
                default:
                    // Any other entity name becomes a generic Entity and Value pair, the same pair
                    // GetOpportunityLogRequests uses.
                    builder.Filters.Add(new StringFilter("and", "Entity", filterEntity));
                    builder.Filters.Add(new StringFilter("and", "Value", filterValue));
                    break;
            }
        }

        private async Task<List<T>> GetList<T>(EndpointBuilder builder) where T : class
        {
            return await _dataSource.GetListAsync<T>(builder.Build(), CancellationTokenSource.Token);
        }

        private static string OrderByField(SortingOption sortingOption)
        {
            // CreatedDate is the only sort field besides the start and end dates; every other
            // option falls back to ModifiedDate.
            switch (sortingOption)
            {
                case SortingOption.StartDate:
                    return "StartDate";
                case SortingOption.EndDate:
                    return "EndDate";
                case SortingOption.CreatedDate:
                    return "CreatedDate";
                default:
                    return "ModifiedDate";
            }
        }

        /// <summary>
        /// Shared with the modules that read request lists themselves. Without careAboutUnread
        /// every item counts as read. An item's pending action, when there is one, names its
        /// state before the status does.
        /// </summary>
        public static List<RequestListItem> ConvertToRequestListFromData(List<RequestListItemData> data, SortingOption sortingOption, int statusIdForRejected = RejectedStatus, bool careAboutUnread = false)
        {
            var list = new List<RequestListItem>();
            // A null answer gives an empty list, so the callers that pass data straight through
            // never return null.
            if (data == null)
            {
                return list;
            }

            foreach (var item in data)
            {
                // A pending action's description wins over the status description. If the chosen
                // text is blank, the status type description is used. Example: no action text and
                // a status of " " give StatusTypeDescription.
                var status = !string.IsNullOrEmpty(item.ActionDescription) ? item.ActionDescription : item.StatusDescription;
                // StatusId likewise prefers a non-zero Action. SortDate follows the sort option,
                // and CreatedDate falls back to ModifiedDate. Missing amounts and actor ids become
                // 0. An OpportunityID that is not an integer becomes 0.
                list.Add(new RequestListItem
                {
                    RequestId = item.ID,
                    IsRead = !careAboutUnread || item.IsRead,
                    Description = item.Description,
                    StatusId = item.Action != 0 ? item.Action : item.Status,
                    Status = string.IsNullOrWhiteSpace(status) ? item.StatusTypeDescription : status,
                    Amount = item.Amount ?? 0,
                    CurrencyCode = item.CurrencyCode,
                    RequestType = item.RequestTypeDescription,
                    LastActorId = item.LastActorID ?? 0,
                    CurrentActorId = item.CurrentActorId ?? 0,
                    AccountName = item.AccountName,
                    ModifiedDate = item.ModifiedDate,
                    StartDate = item.StartDate,
                    EndDate = item.EndDate,
                    SortDate = sortingOption == SortingOption.StartDate ? item.StartDate : sortingOption == SortingOption.EndDate ? item.EndDate : item.ModifiedDate,
                    StatusIdForRejected = statusIdForRejected,
                    Project = item.ProjectDescription,
                    IsAppointment = item.IsAppointment,
                    IsSalesForecast = item.IsSalesForecast,
                    IsSalesCycleProcessRelated = item.IsSalesCycleProcessRelated,
                    WorkflowCount = item.WorkflowCount,
                    TaskID = item.TaskID,
                    OpportunityId = int.TryParse(item.OpportunityID, out var opportunityId) ? opportunityId : 0
                });
            }

            return list;
        }

        #endregion

        #region Request types

        /// <summary>
        /// The types the user may create, grouped by main type; the calendar mode lists only the
        /// types that are shown in the calendar.
        /// </summary>
        public async Task<List<RequestTypeCategory>> GetRequestTypeList(RequestTypeListMode mode)
        {
            // Sorting by main type first keeps each category's rows together. GroupBy keeps the
            // order of first appearance, so the categories and the types within them come out
            // alphabetical.
            var builder = new EndpointBuilder(EntityService + "RequestTypeList") { OrderBy = "RequestMainTypeDescription,RequestTypeDescription" };
            if (mode == RequestTypeListMode.Calendar)
            {
                // In calendar mode the server is asked only for types flagged for the calendar.
                builder.Filters.Add(new BoolFilter("CalendarMode", true));
            }

            var data = await _dataSource.GetListAsync<RequestTypeListItemData>(builder.Build(), CancellationTokenSource.Token) ?? new List<RequestTypeListItemData>();
            // A type without a main type is filed under the empty key, so it still appears, in a
            // category with an empty description.
            return data.GroupBy(d => d.RequestMainTypeDescription ?? string.Empty)
                .Select(g => new RequestTypeCategory
                {
                    CategoryDescription = g.Key,
                    RequestTypes = g.Select(d => new RequestType { ID = d.RequestType, RequestTypeDescription = d.RequestTypeDescription, SupportMultipleEntry = d.SupportsMultipleEntry }).ToList()
                }).ToList();
        }

        public async Task<List<RequestTypeCategory>> GetRecentRequestTypeList(RequestTypeListMode mode)
        {
            // The recently used types come without main types, so they are returned as one
            // category without a description.
            var builder = new EndpointBuilder(EntityService + "RecentlyUsedRequestTypeList");
            if (mode == RequestTypeListMode.Calendar)
            {
                builder.Filters.Add(new BoolFilter("CalendarMode", true));
            }

            var data = await _dataSource.GetListAsync<RecentlyUsedRequestTypeListItemData>(builder.Build(), CancellationTokenSource.Token);
            var category = new RequestTypeCategory();
            category.RequestTypes.AddRange((data ?? new List<RecentlyUsedRequestTypeListItemData>())
                .Select(d => new RequestType { ID = d.RequestType, RequestTypeDescription = d.RequestTypeDescription, SupportMultipleEntry = d.SupportsMultipleEntry }));
            return new List<RequestTypeCategory> { category };
        }

        /// <summary>
        /// The number of requests per type, grouped by category, as the list filtered by
        /// involvement and entity would show them.
        /// </summary>
        public async Task<List<RequestTypeCategory>> GetRequestSummaryList(bool filterSalesRequests, Involvement? involvement = null, string filterEntity = "", string filter = "")
        {
            // Only the three columns the summary needs are selected. No Top is set, so the counts
            // cover whatever one list call returns.
            var builder = new EndpointBuilder(EntityService + "RequestSearchList")
            {
                Select = new List<string> { "RequestType", "RequestTypeDescription", "IsSalesForecast" }
            };
            if (filterSalesRequests)
            {
                // When requested, sales forecast requests are left out of the counts.
                builder.Filters.Add(new BoolFilter("IsSalesForecast", false));
            }
            Narrow(builder, involvement, filterEntity, filter);

            var requests = await _dataSource.GetListAsync<RequestListItemData>(builder.Build(), CancellationTokenSource.Token) ?? new List<RequestListItemData>();
            // The type list is read unfiltered, after the requests; it is used only to look up
            // each type's main type.
            var types = await _dataSource.GetListAsync<RequestTypeListItemData>(EntityService + "RequestTypeList", CancellationTokenSource.Token) ?? new List<RequestTypeListItemData>();
            return SummarizeByType(requests, types);
        }

        /// <summary>
        /// Counts the requests of each type and files the types under their main type; a type
        /// that the type list does not know is filed under no category.
        /// </summary>
        public static List<RequestTypeCategory> SummarizeByType(List<RequestListItemData> requests, List<RequestTypeListItemData> types)
        {
            // Example: requests of types 4, 4 and 7, with a type list that files 4 under "A" and
            // does not know 7, give category "" holding type 7 with count 1 and category "A"
            // holding type 4 with count 2. The empty key sorts first. A type's description comes
            // from the first request of its group.
            return requests.GroupBy(r => r.RequestType)
                .Select(g => new
                {
                    Category = types.FirstOrDefault(t => t.RequestType == g.Key)?.RequestMainTypeDescription ?? string.Empty,
                    Type = new RequestType { ID = g.Key, RequestTypeDescription = g.First().RequestTypeDescription, CountPerType = g.Count() }
                })
                .GroupBy(t => t.Category)
                .OrderBy(c => c.Key)
                .Select(c => new RequestTypeCategory { CategoryDescription = c.Key, RequestTypes = c.Select(t => t.Type).OrderBy(t => t.RequestTypeDescription).ToList() })
                .ToList();
        }

        #endregion

        #region Remarks

        public async Task<string> GetRemarks(Guid messageId)
        {
            // Fetches the text stored under a message id, the id that UploadRemarks returned.
            return await _binaryDataSource.RetrieveBinaryData(messageId, CancellationTokenSource.Token);
        }

        public async Task<Guid?> UploadRemarks(string result)
        {
            // Empty or null text uploads nothing and returns null.
            if (string.IsNullOrEmpty(result))
            {
                return null;
            }

            var messageId = Guid.NewGuid();
            // Every upload uses a fresh message id; the id is returned only when the upload
            // reports success.
            return await _binaryDataSource.UploadBinaryData(messageId, result, CancellationTokenSource) ? messageId : (Guid?)null;
        }

        #endregion

        #region Attachments and signatures

        public async Task<IEnumerable<AttachmentListItem>> GetAttachmentListAsync(Guid requestId)
        {
            // Returns only the files whose names do not start with "signature".
            return (await GetAttachments(requestId, false)).Select(ConvertToAttachmentListItem);
        }

        public Task<bool> DeleteAttachment(Guid attachmentId)
        {
            // The key uses the guid'...' literal form of the entity service.
            return _dataSource.DeleteAsync($"{EntityService}DocumentAttachment(guid'{attachmentId}')", CancellationTokenSource.Token);
        }

        public Task<byte[]> GetAttachmentAsync(Guid documentId, Guid attachmentId, string fileName)
        {
            // The download is addressed by both the document id and the attachment id; the file
            // name is passed on to the data source.
            return _dataSource.GetFileAsync($"/docs/DocBinBlob.aspx?ID={documentId}&AttID={attachmentId}&Download=1", fileName, CancellationTokenSource.Token);
        }

        public async Task<Guid?> UploadAttachment(Stream fileStream, IUploadProgress progressListener)
        {
            var messageId = Guid.NewGuid();
            // The stream is copied from its current position into memory and uploaded as one byte
            // array. The caller keeps ownership of fileStream; it is not disposed here.
            using (var memory = new MemoryStream())
            {
                await fileStream.CopyToAsync(memory);
                return await _binaryDataSource.UploadBinaryData(messageId, memory.ToArray(), progressListener, CancellationTokenSource) ? messageId : (Guid?)null;
            }
        }

        public async Task<List<Guid>> UploadMultipleAttachments(List<string> fileNames, List<Stream> files, Guid? requestId, IUploadProgress progressListener)
        {
            var ids = new List<Guid>();
            // Files and names are paired by index, so fileNames needs at least as many entries as
            // files. Example: "scan.v2.PDF" is linked with the name "scan.v2" and the extension
            // "PDF".
            for (var i = 0; i < files.Count; i++)
            {
                var messageId = await UploadAttachment(files[i], progressListener);
                // A failed upload is skipped without an error, so the returned ids may be fewer
                // than the files.
                if (!messageId.HasValue)
                {
                    continue;
                }

                // Without a request id the files are only uploaded; the caller links them later.
                if (requestId.HasValue)
                {
                    await SaveAttachmentToRequest(requestId.Value, messageId.Value, Path.GetFileNameWithoutExtension(fileNames[i]), Path.GetExtension(fileNames[i]).TrimStart('.'), false);
                }
                ids.Add(messageId.Value);
            }
            return ids;
        }

        public Task<AttachmentListItem> SaveAttachmentToRequest(Guid requestId, Guid messageId, string fileName, string extension, bool isNew)
        {
            // isNew has no effect here. The file is linked as a plain attachment, and a null name
            // falls back to the message id.
            return LinkAttachment(requestId, messageId, fileName, extension, false);
        }

        public async Task<bool> LinkAttachmentsToRequest(AttachmentLinkPostData postData)
        {
            // Both the entity id and each attachment id must parse as Guids or Guid.Parse throws.
            // The links are made one after another, and true is returned whenever no exception
            // occurs. The files are linked with no name or extension, so each one is named by its
            // message id.
            var requestId = Guid.Parse(postData.entityId);
            foreach (var id in postData.attachmentIds)
            {
                await LinkAttachment(requestId, Guid.Parse(id), null, null, false);
            }
            return true;
        }

        public Task<List<Guid>> UploadSignature(string fileName, Stream file, Guid? requestId, IUploadProgress progressListener)
        {
            // The signature is only uploaded here; SaveSignatureToRequest links it.
            return UploadMultipleAttachments(new List<string> { fileName }, new List<Stream> { file }, null, progressListener);
        }

        public Task<AttachmentListItem> SaveSignatureToRequest(Guid requestId, Guid messageId, string fileName, string extension, bool isNew)
        {
            // GetSignatureAsync finds a signature only if its stored name starts with "signature".
            // The default name ensures this when fileName is null; a custom name must begin with
            // it.
            return LinkAttachment(requestId, messageId, fileName, extension, true);
        }

        public async Task<AttachmentListItem> GetSignatureAsync(Guid requestId)
        {
            // Returns the first matching file, or null when the request has no signature.
            var signature = (await GetAttachments(requestId, true)).FirstOrDefault();
            return signature == null ? null : ConvertToAttachmentListItem(signature);
        }

        /// <summary>
        /// A request's files, or only its signature: the file whose name starts with "signature".
        /// </summary>
        private async Task<List<AttachmentListItemData>> GetAttachments(Guid requestId, bool signatures)
        {
            var builder = new EndpointBuilder(EntityService + "DocumentAttachment")
            {
                Filters = new List<IFilter> { new GuidFilter("DocumentID", requestId) }
            };
            var attachments = await _dataSource.GetListAsync<AttachmentListItemData>(builder.Build(), CancellationTokenSource.Token) ?? new List<AttachmentListItemData>();
            // The prefix test ignores case. A null file name counts as not starting with
            // "signature", so such a file is listed among the plain attachments.
            return attachments.Where(a => (a.AttachmentFileName ?? string.Empty).StartsWith("signature", StringComparison.OrdinalIgnoreCase) == signatures).ToList();
        }

        private async Task<AttachmentListItem> LinkAttachment(Guid requestId, Guid messageId, string fileName, string extension, bool isSignature)
        {
            // A missing file name falls back to "signature" for signatures and to the message id
            // otherwise. The extension is sent as given, even when it is null.
            var post = new Newtonsoft.Json.Linq.JObject
            {
                { "MessageID", messageId },
                { "DocumentID", requestId },
                { "AttachmentFileName", fileName ?? (isSignature ? "signature" : messageId.ToString()) },
                { "AttachmentFileExtension", extension }
            };
            var data = await _dataSource.PostAsync<AttachmentListItemData>(EntityService + "DocumentAttachment", post.ToString(), CancellationTokenSource.Token);
            // A null answer gives an item built from the inputs. That item keeps the given file
            // name, so it can differ from the fallback name stored on the server.
            return data == null
                ? new AttachmentListItem { Id = messageId, DocumentId = requestId, AttachmentFileName = fileName, AttachmentFileExtension = extension }
                : ConvertToAttachmentListItem(data);
        }

        private static AttachmentListItem ConvertToAttachmentListItem(AttachmentListItemData data)
        {
            return new AttachmentListItem
            {
                Id = data.ID,
                DocumentId = data.DocumentID,
                AttachmentFileName = data.AttachmentFileName,
                AttachmentFileExtension = data.AttachmentFileExtension
            };
        }

        #endregion

        #region Browsers

        public Task<GenericBrowserResult> GetBrowserData(IEntityProperty prop, object type, object id, string search)
        {
            // Session 0 starts a new browse.
            return GetNextBrowserData(prop, type, id, 0, search);
        }

        /// <summary>
        /// One page of the values a browsable field can take; the session id continues a browse.
        /// </summary>
        public async Task<GenericBrowserResult> GetNextBrowserData(IEntityProperty prop, object type, object id, int sessionId, string search)
        {
            // Unparsable input is not an error: the type becomes 0 and the id becomes Guid.Empty.
            // This lets a request that has not been saved yet still browse.
            int.TryParse(type?.ToString(), out var requestType);
            Guid.TryParse(id?.ToString(), out var requestId);

            var post = JsonConvert.SerializeObject(new RequestBrowserPost(prop, requestType, requestId, sessionId, search));
            // The browse answer comes from the same flow service as the requests, under the
            // "Browse" action.
            var data = await _dataSource.RequestPostAsync<BrowserResultData>("Browse", post, CancellationTokenSource.Token);
            return ConvertToBrowserResult(prop, data);
        }

        /// <summary>
        /// The field's result columns name the value, the display value and the description
        /// (one column serves as both value and display value); without them the first visible
        /// searchable column is the value and the next one the description.
        /// </summary>
        private static GenericBrowserResult ConvertToBrowserResult(IEntityProperty prop, BrowserResultData data)
        {
            var result = new GenericBrowserResult();
            // Missing column information gives an empty result, with no session id and no rows.
            if (data?.ColumnInfo?.results == null)
            {
                return result;
            }

            result.SessionId = data.SessionID;
            var columns = data.ColumnInfo.results;
            var resultColumns = prop.ResultColumns ?? new List<string>();
            var searchable = columns.Where(c => c.IsVisible && c.IsSearchable).Select(c => c.BaseName).ToList();

            // Example: result columns [Code, Name, Descr] give value Code, display value Name and
            // description Descr. [Code, Name] give value and display value Code and description
            // Name. No result columns give the first visible searchable column and the next such
            // column as the description.
            var valueColumn = resultColumns.Count > 0 ? resultColumns[0] : searchable.FirstOrDefault();
            var displayValueColumn = resultColumns.Count > 2 ? resultColumns[1] : valueColumn;
            var descriptionColumn = resultColumns.Count > 2 ? resultColumns[2] : resultColumns.Count > 1 ? resultColumns[1] : searchable.FirstOrDefault(c => c != valueColumn);

            // Finds the last column whose base name equals the name or ends with "." plus the
            // name, ignoring case. Example: "Code" matches "Account.Code". A null name gives -1.
            int IndexOf(string name) => name == null ? -1 : columns.FindLastIndex(c =>
                c.BaseName.Equals(name, StringComparison.OrdinalIgnoreCase) || c.BaseName.EndsWith("." + name, StringComparison.OrdinalIgnoreCase));

            var valueIndex = IndexOf(valueColumn);
            var displayValueIndex = IndexOf(displayValueColumn);
            var descriptionIndex = IndexOf(descriptionColumn);

            // Every column is copied, including hidden ones, so the column list stays aligned with
            // the row values.
            foreach (var column in columns)
            {
                result.ColumnInfo.Add(new BrowserColumn
                {
                    BaseName = column.BaseName,
                    DataType = column.DataType,
                    Name = column.Name,
                    SelectionValues = column.SelectionValues,
                    IsQuickSearch = column.IsQuickSearch,
                    IsSearchable = column.IsSearchable,
                    IsVisible = column.IsVisible
                });
            }

            // Example of a raw row: \"A\",\"B\" (with the backslashes) loses two characters at
            // each end and splits on the separator \",\", giving A and B.
            foreach (var row in data.Rows?.results ?? new List<BrowserRowResultData>())
            {
                // A row is one string of quoted values in column order.
                var values = row.Values.Substring(2, row.Values.Length - 4).Split(new[] { "\\\",\\\"" }, StringSplitOptions.None);
                // A column that was not found leaves its field null instead of failing.
                var record = new BrowserRow
                {
                    Value = valueIndex >= 0 ? values[valueIndex] : null,
                    DisplayValue = displayValueIndex >= 0 ? values[displayValueIndex] : null,
                    DisplayDescription = descriptionIndex >= 0 ? values[descriptionIndex] : null
                };
                // Keys are the last segment of each base name, ignoring case. A later column with
                // the same key overwrites an earlier one, and values beyond the number of columns
                // are ignored.
                var columnValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (var i = 0; i < columns.Count && i < values.Length; i++)
                {
                    columnValues[columns[i].BaseName.Substring(columns[i].BaseName.LastIndexOf('.') + 1)] = values[i];
                }
                ProjectBrowserRows.SetColumns(record, columnValues);
                result.Records.Add(record);
            }

            return result;
        }

        #endregion

        #region Conversion

        /// <summary>
        /// Turns the flow service's answer into a request: the description, the remarks (Remarks or
        /// RequestRemarks), the workflow remarks and the attachment flag become the request's own
        /// fields, the other fields its properties
        /// (linked to the fields they depend on), and the flow its stages.
        /// </summary>
        public static Models.Request ConvertToRequestFromData(RequestData data)
        {
            // Without a header there is no request. The flow calls above then return null, and
            // RemoveFromWorkflow returns false.
            if (data?.RequestHeader == null)
            {
                return null;
            }

            var header = data.RequestHeader;
            // The request number becomes text in invariant culture. The project number is read
            // from the answer itself, not from its header.
            var request = new Models.Request
            {
                RequestId = header.RequestID,
                RequestCommentsFreezed = header.RequestCommentsFreezed,
                WorkflowCommentsFreezed = header.WorkflowCommentsFreezed,
                UseInCalendar = header.UseInCalendar,
                UseMultiLine = header.UseLine,
                Modifier = header.Modifier,
                ModifierName = header.ModifierName,
                RequestNumber = header.RequestNumber.ToString(CultureInfo.InvariantCulture),
                RequestType = header.RequestType,
                RequestTypeDescription = header.RequestTypeDescription,
                AttachmentCount = header.RequestAttachmentCount,
                SignatureCount = header.RequestSignatureCount,
                UseTimestamp = header.UseTimestamp,
                StatusDescription = header.Status,
                StatusId = header.StatusID,
                UseInSalesBudget = header.UseInSalesBudget,
                Modified = header.Modified,
                ProjectNumber = data.ProjectNumber
            };

            // Fields whose data type the app does not handle come back null and are dropped before
            // linking.
            var properties = (data.Request?.results ?? new List<RequestPropertyData>()).Select(ConvertToProperty).Where(p => p != null).ToList();
            foreach (var property in properties)
            {
                // Leading field names are matched by name, ignoring case. A link is made only when
                // exactly one field matches, so a name that is missing or appears twice links
                // nothing. Linking runs before fields such as Description are moved out, so those
                // fields can be parents too.
                foreach (var leadingField in property.LeadingFields)
                {
                    var parents = properties.Where(p => p.Name.Equals(leadingField, StringComparison.OrdinalIgnoreCase)).ToList();
                    if (parents.Count == 1)
                    {
                        property.DependencyParents.Add(parents[0]);
                        parents[0].DependencyChildren.Add(property);
                    }
                }
            }

            foreach (var property in properties)
            {
                // Unlike the other lookups this switch is case-sensitive. If both Remarks and
                // RequestRemarks are present, the later one wins. A field of an unexpected type
                // turns into a null request field through the as cast.
                switch (property.Name)
                {
                    case "Description":
                        request.Description = property as RequestProperty<string>;
                        break;
                    case "Remarks":
                    case "RequestRemarks":
                        request.RequestRemarks = property as RequestProperty<string>;
                        break;
                    case "WorkflowRemarks":
                    case "WorkflowComments":
                        request.WorkflowRemarks = property as RequestProperty<string>;
                        break;
                    case "Attachments":
                        request.Attachments = property as RequestProperty<bool>;
                        break;
                    default:
                        request.RequestProperties.Add(property);
                        break;
                }
            }

            // Each remarks field takes the field named after it plus "ID" as its message id. For
            // example, RequestRemarks takes RequestRemarksID. That field is moved out of the
            // property list, so it is not shown separately but is still saved through
            // SaveRemarksToRequest.
            foreach (var remarks in new[] { request.RequestRemarks, request.WorkflowRemarks })
            {
                var messageId = remarks == null ? null : request.RequestProperties.FirstOrDefault(p => p.Name.Equals(remarks.Name + "ID", StringComparison.OrdinalIgnoreCase));
                if (messageId != null)
                {
                    remarks.RelatedProperty = messageId;
                    request.RequestProperties.Remove(messageId);
                }
            }

            // An amount is shown and edited with its currency; the currency stays a field of its own, so it is saved.
            var amount = request.RequestProperties.FirstOrDefault(p => p.Name.Equals("Amount", StringComparison.OrdinalIgnoreCase));
            if (amount != null)
            {
                // The currency is linked only when a CurrencyCode field exists; otherwise the
                // amount keeps a null related property.
                amount.RelatedProperty = request.RequestProperties.FirstOrDefault(p => p.Name.Equals("CurrencyCode", StringComparison.OrdinalIgnoreCase));
            }

            // The actions the server offers are kept in server order; their names are what
            // DoAction sends back.
            foreach (var action in data.Actions?.results ?? new List<ActionData>())
            {
                request.Actions.Add(new Action { Name = action.Name, Caption = action.Caption });
            }

            // A rejection date that cannot be parsed in invariant culture, or is missing, becomes
            // null.
            foreach (var stage in data.Flow?.Stages?.results ?? new List<StageData>())
            {
                request.Stages.Add(new Stage
                {
                    Name = stage.Name,
                    Caption = stage.Caption,
                    Role = stage.Role,
                    RoleLevel = stage.RoleLevel,
                    RoleCaption = stage.RoleCaption,
                    RoleLevelCaption = stage.RoleLevelCaption,
                    PersonActors = ConvertToActors(stage.PersonActors),
                    RoleActors = ConvertToActors(stage.RoleActors),
                    RemarkedActors = ConvertToActors(stage.PersonRemarked),
                    RejectedBy = stage.RejectedBy == null ? null : ConvertToActor(stage.RejectedBy),
                    RejectedOn = DateTime.TryParse(stage.RejectedOn, CultureInfo.InvariantCulture, DateTimeStyles.None, out var rejectedOn) ? rejectedOn : (DateTime?)null
                });
            }

            // The current stage is matched by exact name; a flow with no current name, or an
            // unknown one, leaves it null.
            request.CurrentStage = request.Stages.FirstOrDefault(s => s.Name == data.Flow?.Current);
            request.IsRejected = request.Stages.Any(s => s.RejectedBy != null);
            // Example: three stages, none rejected, and no current stage give IsCompleted true. A
            // request with no stages is never completed, and any stage with RejectedBy set marks
            // the request rejected and not completed.
            request.IsCompleted = !request.IsRejected && request.Stages.Count > 0 && request.CurrentStage == null;
            return request;
        }

        private static List<Actor> ConvertToActors(ResultsList<ActorData> actors)
        {
            // Missing actor lists become empty lists, so stages never hold null actor lists.
            return (actors?.results ?? new List<ActorData>()).Select(ConvertToActor).ToList();
        }

        private static Actor ConvertToActor(ActorData actor)
        {
            return new Actor { Caption = actor.Caption, Name = actor.Name, ActionDate = actor.ActionDate, PersonId = actor.PersonID };
        }

        /// <summary>
        /// Builds the typed property for a field; a type the app does not know drops the field.
        /// Numbers are read with '.' as the decimal separator.
        /// </summary>
        private static IRequestProperty ConvertToProperty(RequestPropertyData item)
        {
            // The value is read through its text form; null or empty text counts as no value.
            var text = item.Value?.ToString();
            var hasValue = !string.IsNullOrEmpty(text);
            IRequestProperty property;
            DataType dataType;

            // The data type names are compared exactly, so a differently cased name drops the
            // field.
            switch (item.DataType)
            {
                case "Int32":
                    dataType = DataType.Int;
                    // NumberStyles.Any accepts group separators and zero fractions in invariant
                    // culture. Example: "1,000" gives 1000 and "12.0" gives 12, while "12.5" gives
                    // null.
                    property = Typed<int?>(hasValue && int.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out var i) ? i : (int?)null);
                    break;
                case "String":
                    dataType = DataType.String;
                    // A missing string becomes empty text, never null.
                    property = Typed(text ?? string.Empty);
                    break;
                case "Double":
                    dataType = DataType.Double;
                    // The point is the decimal separator and the comma a group separator. Example:
                    // "1.5" gives 1.5 and "1,5" gives 15.
                    property = Typed<double?>(hasValue && double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? d : (double?)null);
                    break;
                case "Boolean":
                    dataType = DataType.Bool;
                    // Only text that parses as true, in any case, gives true. A missing value, "1"
                    // or "yes" gives false, never null.
                    property = Typed(hasValue && bool.TryParse(text, out var b) && b);
                    break;
                case "DateTime":
                case "Time":
                    // Date and time fields are parsed the same way and differ only in the DataType
                    // they report.
                    dataType = item.DataType == "Time" ? DataType.Time : DataType.Date;
                    property = Typed<DateTime?>(hasValue && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : (DateTime?)null);
                    break;
                case "Guid":
                    dataType = DataType.Guid;
                    property = Typed<Guid?>(hasValue && Guid.TryParse(text, out var g) ? g : (Guid?)null);
                    break;
                default:
                    return null;
            }

            property.Name = item.Name;
            property.Caption = item.Caption;
            property.DataType = dataType;
            property.DataTypeString = item.DataType;
            property.Entity = item.Entity;
            property.IsMandatory = item.IsMandatory;
            property.IsMandatoryForRejection = item.IsMandatoryForRejection;
            property.IsReadOnly = item.IsReadOnly;
            property.HasNoRights = item.IsNoRights;
            property.IsBrowseable = item.IsBrowseable;
            // Both lists are comma-separated with the spaces around each item trimmed away; an
            // empty or missing text gives an empty list.
            property.ResultColumns = SplitList(item.ResultCol, ",");
            property.LeadingFields = SplitList(item.LeadingFields, ",");
            if (property.IsBrowseable)
            {
                // Only browsable fields receive the display value and description that the browser
                // shows.
                property.SetInitialBrowserValue(item.DisplayValue, item.DisplayDescription);
            }

            // Options are separated by ';', their parts by ',': value, description, term id.
            foreach (var option in SplitList(item.SelectionValues, ";"))
            {
                // Example: "A , Alpha , 7" gives value A, description Alpha and term id 7. "B"
                // alone gives value B, description B and an empty term id.
                var parts = Regex.Split(option, "\\s*,\\s*");
                property.SelectionValues.Add(new SelectionValue
                {
                    Value = parts[0],
                    Description = parts.Length > 1 && !string.IsNullOrWhiteSpace(parts[1]) ? parts[1] : parts[0],
                    TermId = parts.Length > 2 ? parts[2] : string.Empty
                });
            }

            return property;
        }

        private static RequestProperty<T> Typed<T>(T value)
        {
            // The value is set through SetInitialValue rather than assigned, so the property
            // starts from that value as its initial state.
            var property = new RequestProperty<T>();
            property.SetInitialValue(value);
            return property;
        }

        private static List<string> SplitList(string text, string separator)
        {
            // Example: " a , b,,c " is trimmed and split on commas with surrounding spaces into a,
            // b, an empty item and c; the empty item is dropped, leaving a, b and c.
            return string.IsNullOrWhiteSpace(text)
                ? new List<string>()
                : Regex.Split(text.Trim(), "\\s*" + Regex.Escape(separator) + "\\s*").Where(s => s.Length > 0).ToList();
        }

        #endregion
    }
}
