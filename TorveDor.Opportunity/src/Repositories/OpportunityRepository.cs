/*
 * Talks to the server through ISynergyDataSource. Each method builds an EndpointBuilder with
 * filters, ordering and paging, fetches or merges data, and maps the data models into app models.
 * The paged list and history calls share the _skipToken cursor, so a first-page call must come
 * before its Next calls. Updates are serialized by hand into a single-quoted JSON-like body. All
 * requests use the base class CancellationTokenSource, and IBaseRepository.Cancel forwards to
 * base.Cancel.
 */
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Repositories;
using CyveTix.Synergy.Interfaces;
using TorveDor.Opportunity.DataModels;
using TorveDor.Opportunity.Helpers;
using TorveDor.Opportunity.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace TorveDor.Opportunity.Repositories
{
    public class OpportunityRepository : BaseRepository, IOpportunityRepository, IBaseRepository
    {
        /// <summary>
        /// Cursor from the most recent paged fetch, shared by the list and history calls; null
        /// until the first one.
        /// </summary>
        private string _skipToken;
        private readonly ISynergyDataSource _dataSource;
        private readonly IApplicationInfo _applicationInfo;

        public OpportunityRepository(ISynergyDataSource dataSource, IApplicationInfo applicationInfo)
        {
            _dataSource = dataSource;
            _applicationInfo = applicationInfo;
        }

        /// <summary>
        /// Competitor accounts of opportunity id: rows whose Type is "C", sorted by account name; a
        /// null result maps to an empty list.
        /// </summary>
        public async Task<List<CompetitorListItem>> GetCompetitorList(int id)
        {
            var eb = new EndpointBuilder("/services/calvetro.entity.rest.svc/OpportunityAccount")
            {
                Filters = new List<IFilter>
                {
                    new IntegerFilter("OpportunityID", id),
                    new StringFilter("and", "Type", "C")
                },
                OrderBy = "AccountName"
            };

            var data = await _dataSource.GetListAsync<CompetitorListItemData>(eb.Build(), CancellationTokenSource.Token);

            return ConvertToCompetitorListFromData(data);
        }

        public async Task<List<OpportunityListItem>> GetNextOpportunityList(string sortOption)
        {
            return await GetOpportunityList(sortOption, true);
        }

        /// <summary>
        /// Fetches a single opportunity by ID with the GetActiveRequestID flag set; returns null if
        /// the data source finds none.
        /// </summary>
        public async Task<Models.Opportunity> GetOpportunity(int id)
        {
            var eb = new EndpointBuilder("/services/calvetro.entity.rest.svc/Opportunity");
            eb.Filters.Add(new IntegerFilter("ID", id));
            eb.Filters.Add(new BoolFilter("and", "GetActiveRequestID", true));

            var data = await _dataSource.GetEntityAsync<OpportunityData>(eb.Build(), CancellationTokenSource.Token);

            return ConvertToOpportunityFromData(data);
        }

        public async Task<List<OpportunityListItem>> GetOpportunityHistory(string sortOption)
        {
            return await GetOpportunityList(sortOption, false, true);
        }

        public async Task<List<OpportunityListItem>> GetNextOpportunityHistory(string sortOption)
        {
            return await GetOpportunityList(sortOption, true, true);
        }

        public async Task<List<OpportunityListItem>> GetOpportunityList(string sortOption)
        {
            return await GetOpportunityList(sortOption, false);
        }

        /// <summary>
        /// Builds one page of at most 20 of the signed-in user's deals with DealStatus "U". The
        /// date field named by sortOption is compared with the first day of the previous month:
        /// later for the list, earlier for history. The same field orders the page newest first.
        /// Example: called in month 7, the boundary is day 1 of month 6; called in month 1,
        /// AddMonths(-1) moves it to month 12 of the previous year.
        /// </summary>
        private async Task<List<OpportunityListItem>> GetOpportunityList(string sortOption, bool isNext, bool isHistory = false)
        {
            var now = DateTime.Now;

            var eb = new EndpointBuilder("/services/calvetro.entity.rest.svc/OpportunityList")
            {
                Top = 20,

                Filters = new List<IFilter>
                {
                    new IntegerFilter("OwnerID", _applicationInfo.UserInfo.ResourceId),
                    new StringFilter("and", "DealStatus", "U"),
                    new DateFilter("and", isHistory ? "lt" : "gt", sortOption, new DateTime(now.Year, now.Month, 1).AddMonths(-1))
                },
                OrderBy = sortOption + " desc"
            };

            // IncludeEmptyDates is sent only for history, and only to servers whose reported
            // version exceeds the threshold.
            if (isHistory && _applicationInfo.ServerInfo.ServerVersion > 253.1)
            {
                eb.Filters.Add(new BoolFilter("and", "IncludeEmptyDates", true));
            }

            // First-page calls leave SkipToken unset, which restarts the paging; the stored cursor
            // is replaced after the fetch.
            if (isNext)
            {
                // Without a cursor the last page was reached; asking again returns the first page.
                if (string.IsNullOrEmpty(_skipToken))
                    return new List<OpportunityListItem>();
                eb.SkipToken = _skipToken;
            }

            var data = await _dataSource.GetListAsync<OpportunityListItemData>(eb.Build(), CancellationTokenSource.Token);

            // Taken straight after the fetch so the cursor belongs to this query; the next Next
            // call depends on it.
            _skipToken = _dataSource.SkipToken;

            return ConvertToOpportunityListFromData(data);
        }

        /// <summary>
        /// Reachable only through the interface. Lists all of an account's deals without paging,
        /// using the status filter from SetDealStatusQuery. Results are sorted by lost date and won
        /// date, newest first, then by planned end date, earliest first.
        /// </summary>
        async Task<List<OpportunityListItem>> IOpportunityRepository.GetOpportunityListForAccount(Guid accountId, OpportunityStatus groupBy)
        {
            var eb = new EndpointBuilder("/services/calvetro.entity.rest.svc/OpportunityList")
            {
                Filters = new List<IFilter>
                {
                    new GuidFilter("AccountID", accountId)
                },
                OrderBy = "DealLostDate desc, DealWonDate desc, PlannedEndDate asc"
            };

            SetDealStatusQuery(groupBy, ref eb);

            var data = await _dataSource.GetListAsync<OpportunityListItemData>(eb.Build(), CancellationTokenSource.Token);

            return ConvertToOpportunityListFromData(data);
        }

        /// <summary>
        /// Same shape as the account list but filtered on the owner personId; IsMine still reflects
        /// the signed-in user.
        /// </summary>
        async Task<List<OpportunityListItem>> IOpportunityRepository.GetOpportunityListForPerson(int personId, OpportunityStatus groupBy)
        {

            var eb = new EndpointBuilder("/services/calvetro.entity.rest.svc/OpportunityList")
            {
                Filters = new List<IFilter>
                {
                    new IntegerFilter("OwnerID", personId)
                },
                OrderBy = "DealLostDate desc, DealWonDate desc, PlannedEndDate asc"
            };

            SetDealStatusQuery(groupBy, ref eb);

            var data = await _dataSource.GetListAsync<OpportunityListItemData>(eb.Build(), CancellationTokenSource.Token);

            return ConvertToOpportunityListFromData(data);            
        }

        /// <summary>
        /// Open adds DealStatus "U" and Won adds "W". Lost excludes both, so every other status
        /// counts as lost. An unlisted enum value adds nothing and leaves statuses unfiltered.
        /// </summary>
        void SetDealStatusQuery(OpportunityStatus groupBy, ref EndpointBuilder eb)
        {
            switch (groupBy)
            {
                case OpportunityStatus.Lost:
                    eb.Filters.Add(new StringFilter("and", "ne", "DealStatus", "W"));
                    eb.Filters.Add(new StringFilter("and", "ne", "DealStatus", "U"));
                    break;
                case OpportunityStatus.Won:
                    eb.Filters.Add(new StringFilter("and", "DealStatus", "W"));
                    break;
                case OpportunityStatus.Open:
                    eb.Filters.Add(new StringFilter("and", "DealStatus", "U"));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Loads all lost reasons sorted by description. A null response is treated as empty, so
        /// the result is never null.
        /// </summary>
        async Task<List<ReasonLostListItem>> IOpportunityRepository.GetReasonsLost()
        {
            var eb = new EndpointBuilder("/services/calvetro.entity.rest.svc/OpportunityReason")
            {
                OrderBy = "Description"
            };

            var reasonsData = await _dataSource.GetListAsync<ReasonListItemData>(eb.Build(), CancellationTokenSource.Token);

            var reasons = new List<ReasonLostListItem>();

            foreach (var reasonData in reasonsData ?? new List<ReasonListItemData>())
            {
                var reason = new ReasonLostListItem
                {
                    Code = reasonData.Code,
                    Description = reasonData.Description
                };

                reasons.Add(reason);
            }

            return reasons;
        }

        /// <summary>
        /// Merges edited fields into the opportunity addressed by Id. Remarks and Description are
        /// always sent, empty when null. Dates go as quoted text or bare null. Status and lost
        /// fields are sent only when non-empty. Remarks, Description, LostReasonDescription and
        /// LostToName have backslashes doubled before single quotes are escaped, so the added
        /// backslashes are not doubled again: it's\x becomes it\'s\\x.
        /// </summary>
        public async Task UpdateOpportunity(Models.Opportunity opportunity)
        {
            var eb = new EndpointBuilder(string.Format("/services/calvetro.entity.rest.svc/Opportunity({0})", opportunity.Id));

            var pStr = opportunity.PlannedEndDate == null ? "null" : "'" + opportunity.PlannedEndDate.Value.ToString("yyy-MM-dd") + "'";
            var fStr = opportunity.FollowUpDate == null ? "null" : "'" + opportunity.FollowUpDate.Value.ToString("yyy-MM-dd") + "'";


            var body = "{";

            if (opportunity.Remarks != null)
            {
                body += "'Remarks':'" + opportunity.Remarks.Replace("\\", "\\\\").Replace("'", "\\'") + "',";
            }
            else
            {
                body += "'Remarks':" + "'',";
            }

            if (opportunity.Description != null)
            {
                body += "'Description': '" + opportunity.Description.Replace("\\", "\\\\").Replace("'", "\\'") + "',";
            }
            else
            {
                body += "'Description': '',";
            }

            // The dot separator keeps the amount independent of the device culture: 99.5 stays
            // 99.5, never 99,5.
            body += "'PlannedAmountFC': " + opportunity.PlannedAmountFC.ToString(new NumberFormatInfo { NumberDecimalSeparator = "." }) + ",";
            body += "'PlannedEndDate': " + pStr + ",";
            body += "'FollowUpDate': " + fStr + ",";

            if (!string.IsNullOrEmpty(opportunity.DealStatus))
            {
                body += "'DealStatus': '" + opportunity.DealStatus + "',";
            }

            if (!string.IsNullOrEmpty(opportunity.LostReason))
            {
                body += "'LostReason': '" + opportunity.LostReason + "',";
            }

            if (!string.IsNullOrEmpty(opportunity.LostReasonDescription))
            {
                body += "'LostReasonDescription': '" + opportunity.LostReasonDescription.Replace("\\", "\\\\").Replace("'", "\\'") + "',";
            }

            if (!string.IsNullOrEmpty(opportunity.LostTo))
            {
                body += "'LostTo': '" + opportunity.LostTo + "',";
            }

            if (!string.IsNullOrEmpty(opportunity.LostToName))
            {
                body += "'LostToName': '" + opportunity.LostToName.Replace("\\", "\\\\").Replace("'", "\\'") + "',";
            }

            // Currency closes the object without a trailing comma. Every earlier entry ends in
            // one, so new fields belong above this line.
            body += "'Currency': '" + opportunity.Currency + "'";

            body += "}";

            await _dataSource.MergeAsync(eb.Build(), body, CancellationTokenSource.Token);
        }

        /// <summary>
        /// Logs the opening of opportunity id through SendBacoAppLogAsync. The method is async
        /// void, so the caller cannot await it or observe its completion.
        /// </summary>
        public async void RegisterOpportunityOpened(int id)
        {
            // {{ and }} print literal braces: id 42 yields { 'InputMessage': {
            // 'Entity':'Opportunity', 'Value':'42'} }.
            var inputMessage = string.Format("{{ 'InputMessage': {{ 'Entity':'Opportunity', 'Value':'{0}'}} }}", id);
            await _dataSource.SendBacoAppLogAsync(inputMessage);
        }

        /// <summary>
        /// Null input returns an empty list.
        /// </summary>
        private List<CompetitorListItem> ConvertToCompetitorListFromData(List<CompetitorListItemData> list)
        {
            var result = new List<CompetitorListItem>();

            if (list == null)
                return result;

            foreach (var data in list)
            {
                var item = new CompetitorListItem { AccountId = data.AccountID, AccountName = data.AccountName };

                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// One-to-one field copy; null data returns null.
        /// </summary>
        private Models.Opportunity ConvertToOpportunityFromData(OpportunityData data)
        {
            Models.Opportunity result = null;

            if (data == null)

                return result;

            result = new Models.Opportunity
            {
                Id = data.ID,
                StageDescription = data.StageDescription,
                Description = data.Description,
                PlannedEndDate = data.PlannedEndDate,
                Currency = data.Currency,
                PlannedAmountFC = data.PlannedAmountFC,
                AccountID = data.AccountID,
                AccountName = data.AccountName,
                AccountType = data.AccountType,
                Owner = data.Owner,
                DealStatus = data.DealStatus,
                Remarks = data.Remarks,
                DealLostDate = data.DealLostDate,
                DealWonDate = data.DealWonDate,
                FollowUpDate = data.FollowUpDate,
                ActiveRequestID = data.ActiveRequestID,
                LostReason = data.LostReason,
                LostReasonDescription = data.LostReasonDescription,
                LostTo = data.LostTo,
                LostToName = data.LostToName
            };

            return result;
        }

        private List<OpportunityListItem> ConvertToOpportunityListFromData(List<OpportunityListItemData> data)
        {
            var result = new List<OpportunityListItem>();

            if (data == null)
                return result;

            foreach (OpportunityListItemData listItemData in data)
            {
                // A missing Amount becomes 0 through GetValueOrDefault. A null RequestID sets
                // RequestId to Guid.Empty and IsOpportunity to true; otherwise new Guid parses the
                // text and throws FormatException if it is malformed. IsMine compares OwnerID with
                // the signed-in user's resource ID.
                var opportunity = new OpportunityListItem
                {
                    Id = listItemData.OpportunityID,
                    AccountName = listItemData.AccountName,
                    Amount = listItemData.Amount.GetValueOrDefault(),
                    Currency = listItemData.CurrencyCode,
                    Description = listItemData.Description,
                    EndDate = listItemData.PlannedEndDate,
                    FollowUpDate = listItemData.FollowUpDate,
                    LostDate = listItemData.DealLostDate,
                    WonDate = listItemData.DealWonDate,
                    Status = listItemData.DealStatus,
                    OwnerFullName = listItemData.OwnerName,
                    OwnerId = listItemData.OwnerID,
                    IsMine = listItemData.OwnerID.Equals(_applicationInfo.UserInfo.ResourceId),
                    RequestId = listItemData.RequestID == null ? Guid.Empty : new Guid(listItemData.RequestID),
                    StageDescription = listItemData.StageDescription,
                    IsOpportunity = listItemData.RequestID == null
                };

                result.Add(opportunity);
            }

            return result;
        }

        /// <summary>
        /// Explicit IBaseRepository member that forwards to the base class Cancel.
        /// </summary>
        void IBaseRepository.Cancel()
        {
            base.Cancel();
        }
    }
}
