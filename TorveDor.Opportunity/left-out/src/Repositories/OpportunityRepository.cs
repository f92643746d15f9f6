/*
 * Reads and writes opportunity data through an ISynergyDataSource. Each method builds a REST
 * endpoint with EndpointBuilder filters, ordering and paging, then maps the returned data models
 * into app models in the Conversion region. Paged lists of the current user's deals keep a skip
 * token in the instance between calls, so a first-page call must come before the matching Next
 * call and both should use the same sort option. Updates are serialized by hand into a
 * single-quoted JSON-like body and sent with MergeAsync. Every request passes the token of the
 * base class CancellationTokenSource.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using CyveTix.Helpers;
using CyveTix.Extensions;
using CyveTix.App.Resources;
using CyveTix.Repositories;
using CyveTix.Synergy.Interfaces;
using TorveDor.Opportunity.DataModels;
using TorveDor.Opportunity.DataSources;
using TorveDor.Opportunity.Models;
using CyveTix.DataSources.Interfaces;
using Opp = TorveDor.Opportunity.Models.Opportunity;
using TorveDor.Opportunity.Helpers;

namespace TorveDor.Opportunity.Repositories
{
    public class OpportunityRepository : BaseRepository, IOpportunityRepository
    {

        /// <summary>
        /// Paging cursor shared by the list and history queries. It is overwritten after every
        /// paged fetch, so a Next call continues whichever paged query ran last.
        /// </summary>
        string _skipToken = null;
        private readonly ISynergyDataSource _dataSource;
        private readonly IApplicationInfo _applicationInfo;

        /// <summary>
        /// Both dependencies are kept as given. _applicationInfo supplies the user's resource ID
        /// for the owner filter and the IsMine flag, and the server version for the history filter.
        /// </summary>
        public OpportunityRepository(ISynergyDataSource dataSource, IApplicationInfo applicationInfo)
        {
            this._dataSource = dataSource;
            this._applicationInfo = applicationInfo;
        }

        /// <summary>
        /// Loads the accounts linked to opportunity id whose Type is "C", ordered by AccountName; a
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
                OrderBy = $"AccountName",
            };

            var data = await _dataSource.GetListAsync<CompetitorListItemData>(eb.Build(), CancellationTokenSource.Token);

            return ConvertToCompetitorListFromData(data);
        }

        /// <summary>
        /// Next page of the open list, continuing from the cursor left by the previous paged call.
        /// </summary>
        public async Task<List<OpportunityListItem>> GetNextOpportunityList(string sortOption)
        {
            return await GetOpportunityList(sortOption, true);
        }

        /// <summary>
        /// Filters on ID and sets the GetActiveRequestID flag; a null entity from the data source
        /// yields a null Opportunity.
        /// </summary>
        public async Task<Opp> GetOpportunity(int id)
        {
            var eb = new EndpointBuilder("/services/calvetro.entity.rest.svc/Opportunity");
            eb.Filters.Add(new IntegerFilter("ID", id));
            eb.Filters.Add(new BoolFilter("and", "GetActiveRequestID", true));

            var opportunityData = await _dataSource.GetEntityAsync<OpportunityData>(eb.Build(), CancellationTokenSource.Token);

            return ConvertToOpportunityFromData(opportunityData);

        }

        /// <summary>
        /// History page: the same query as the open list, with the date comparison reversed.
        /// </summary>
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
        /// Shared engine for the four paged calls. It filters on the signed-in user as owner and
        /// DealStatus "U". It compares the date field named by sortOption with the first day of the
        /// previous month: after it for the list, before it for history. Results come 20 at a time,
        /// ordered by that same field descending, so sortOption must name a date field. Example:
        /// called in month 5, the boundary is day 1 of month 4; called in month 1, AddMonths(-1)
        /// rolls back to month 12 of the previous year.
        /// </summary>
        private async Task<List<OpportunityListItem>> GetOpportunityList(string sortOption, bool isNext, bool isHistory = false)
        {
            var currentDate = DateTime.Now;
            var lastMonth = currentDate.AddMonths(-1);
            // Truncating to day 1 at midnight makes the boundary independent of the day and hour
            // of the call within a month.
            lastMonth = new DateTime(lastMonth.Year, lastMonth.Month, 1);

            var eb = new EndpointBuilder("/services/calvetro.entity.rest.svc/OpportunityList")
            {
                Top = 20,
                Filters = new List<IFilter>
                {
                    new IntegerFilter("OwnerID", _applicationInfo.UserInfo.ResourceId),
                    new StringFilter("and", "DealStatus", "U"),
                    new DateFilter("and", isHistory ? "lt" : "gt", sortOption, lastMonth)
                },
                OrderBy = $"{sortOption} desc"
            };

            // Only history queries get the IncludeEmptyDates flag, and only when the reported
            // server version passes the threshold.
            if (isHistory && _applicationInfo.ServerInfo.ServerVersion > 253.1)
            {
                eb.Filters.Add(new BoolFilter("and", "IncludeEmptyDates", true));
            }

            // First-page calls leave SkipToken unset, so paging restarts. Next calls send the
            // stored cursor, which is null before any paged call.
            if (isNext)
            {
                eb.SkipToken = _skipToken;
            }
            var data = await _dataSource.GetListAsync<OpportunityListItemData>(eb.Build(), CancellationTokenSource.Token);

            _skipToken = _dataSource.SkipToken;

            return ConvertToOpportunityListFromData(data);
        }

        /// <summary>
        /// Explicit interface member, reachable only through IOpportunityRepository. Lists every
        /// deal of an account without paging, filtered by groupBy. Results are ordered by lost date
        /// and won date, newest first, then by planned end date, earliest first.
        /// </summary>
        async Task<List<OpportunityListItem>> IOpportunityRepository.GetOpportunityListForAccount(Guid accountId, Helpers.Enums.OpportunityStatus groupBy)
        {
            var eb = new EndpointBuilder("/services/calvetro.entity.rest.svc/OpportunityList")
            {
                Filters = new List<IFilter>
                {
                    new GuidFilter("AccountID", accountId),
                },
                OrderBy = "DealLostDate desc, DealWonDate desc, PlannedEndDate asc"
            };

            SetDealStatusQuery(groupBy, ref eb);

            var data = await _dataSource.GetListAsync<OpportunityListItemData>(eb.Build(), CancellationTokenSource.Token);

            return ConvertToOpportunityListFromData(data);
        }

        /// <summary>
        /// Same query as the account list but keyed on the owner personId, so it can list another
        /// person's deals; IsMine still compares against the signed-in user.
        /// </summary>
        async Task<List<OpportunityListItem>> IOpportunityRepository.GetOpportunityListForPerson(int personId, Helpers.Enums.OpportunityStatus groupBy)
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
        /// Adds the deal-status filter for groupBy. Open keeps "U" and Won keeps "W". Lost keeps
        /// every status that is neither, so any other code counts as lost. A value outside these
        /// three cases adds no filter, and all statuses are returned.
        /// </summary>
        private void SetDealStatusQuery(Helpers.Enums.OpportunityStatus groupBy, ref EndpointBuilder eb)
        {
            switch (groupBy)
            {
                case Helpers.Enums.OpportunityStatus.Lost:
                    eb.Filters.Add(new StringFilter("and", "ne", "DealStatus", "W"));
                    eb.Filters.Add(new StringFilter("and", "ne", "DealStatus", "U"));
                    break;
                case Helpers.Enums.OpportunityStatus.Won:
                    eb.Filters.Add(new StringFilter("and", "DealStatus", "W"));
                    break;
                case Helpers.Enums.OpportunityStatus.Open:
                    eb.Filters.Add(new StringFilter("and", "DealStatus", "U"));
                    break;
            }
        }

        /// <summary>
        /// Loads all lost reasons ordered by description and copies each into a ReasonLostListItem.
        /// </summary>
        async Task<List<ReasonLostListItem>> IOpportunityRepository.GetReasonsLost()
        {
            var eb = new EndpointBuilder("/services/calvetro.entity.rest.svc/OpportunityReason")
            {
                OrderBy = "Description",
            };

            var data = await _dataSource.GetListAsync<ReasonListItemData>(eb.Build(), CancellationTokenSource.Token);

            List<ReasonLostListItem> list = new List<ReasonLostListItem>();

            foreach (var opportunityReason in data)
            {
                ReasonLostListItem item = new ReasonLostListItem
                {
                    Code = opportunityReason.Code,
                    Description = opportunityReason.Description
                };

                list.Add(item);
            }

            return list;
        }

        /// <summary>
        /// Sends an opportunity's editable fields with MergeAsync to the entity addressed by its
        /// Id. Free text passes through EscapeJsonString. Remarks and Description are always sent,
        /// with null becoming an empty string. Dates are sent as quoted text or as the literal
        /// null. The status and lost fields are included only when they are non-empty.
        /// </summary>
        public async Task UpdateOpportunity(Opp opportunity)
        {
            EndpointBuilder eb = new EndpointBuilder($"/services/calvetro.entity.rest.svc/Opportunity({opportunity.Id})");

            // A null date becomes the bare token null, not a quoted string.
            string PlannedEndDate = opportunity.PlannedEndDate == null ? "null" :
                "'" + opportunity.PlannedEndDate.Value.ToString("yyy-MM-dd") + "'";

            string FollowUpDate = opportunity.FollowUpDate == null ? "null" :
                "'" + opportunity.FollowUpDate.Value.ToString("yyy-MM-dd") + "'";

            // Start the query
            string entity = "{";

            if (opportunity.Remarks != null)
            {
                entity += "'Remarks':'" + EscapeJsonString(opportunity.Remarks) + "',";
            }
            else
            {
                entity += "'Remarks':'',";
            }

            if (opportunity.Description != null)
            {
                entity += "'Description': '" + EscapeJsonString(opportunity.Description) + "',";
            }
            else
            {
                entity += "'Description': '',";
            }

            // The dot separator makes the output independent of culture: 1234.5 is written as
            // 1234.5 even where the culture would print 1234,5.
            entity += "'PlannedAmountFC': " + opportunity.PlannedAmountFC.ToString(new NumberFormatInfo() { NumberDecimalSeparator = "." }) + ",";
            entity += "'PlannedEndDate': " + PlannedEndDate + ",";
            entity += "'FollowUpDate': " + FollowUpDate + ",";

            if (!string.IsNullOrEmpty(opportunity.DealStatus))
            {
                entity += "'DealStatus': '" + EscapeJsonString(opportunity.DealStatus) + "',";
            }

            if (!string.IsNullOrEmpty(opportunity.LostReason))
            {
                entity += "'LostReason': '" + EscapeJsonString(opportunity.LostReason) + "',";
            }

            if (!string.IsNullOrEmpty(opportunity.LostReasonDescription))
            {
                entity += "'LostReasonDescription': '" + EscapeJsonString(opportunity.LostReasonDescription) + "',";
            }

            if (!string.IsNullOrEmpty(opportunity.LostTo))
            {
                entity += "'LostTo': '" + EscapeJsonString(opportunity.LostTo) + "',";
            }

            if (!string.IsNullOrEmpty(opportunity.LostToName))
            {
                entity += "'LostToName': '" + EscapeJsonString(opportunity.LostToName) + "',";
            }

            // Last entry, written without a trailing comma. Every earlier entry ends in a comma,
            // so any new field must go before this line to keep the body well-formed.
            entity += "'Currency': '" + EscapeJsonString(opportunity.Currency) + "'";

            // Close the query
            entity += "}";

            await _dataSource.MergeAsync(eb.Build(), entity, CancellationTokenSource.Token);

        }

        /// <summary>
        /// Doubles backslashes first, then escapes single quotes, so the backslash added before a
        /// quote is not doubled again: it's\x becomes it\'s\\x. Null yields an empty string.
        /// </summary>
        private static string EscapeJsonString(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Logs the opening of opportunity id through SendBacoAppLogAsync. The caller gets no task
        /// and cannot await completion.
        /// </summary>
        public async void RegisterOpportunityOpened(int id)
        {
            // Doubled braces produce literal braces: id 42 gives { 'InputMessage': {
            // 'Entity':'Opportunity', 'Value':'42'} }.
            var entity = $"{{ 'InputMessage': {{ 'Entity':'Opportunity', 'Value':'{id}'}} }}";
            await _dataSource.SendBacoAppLogAsync(entity);
        }

        #region Conversion

        /// <summary>
        /// Null input yields an empty list, never null.
        /// </summary>
        private List<CompetitorListItem> ConvertToCompetitorListFromData(List<CompetitorListItemData> list)
        {
            var competitorListItemList = new List<CompetitorListItem>();

            if (list != null)
            {
                foreach (var item in list)
                {
                    var listItem = new CompetitorListItem
                    {
                        AccountId = item.AccountID,
                        AccountName = item.AccountName
                    };
                    competitorListItemList.Add(listItem);
                }
            }
            return competitorListItemList;
        }

        /// <summary>
        /// Copies every field one to one. Null data yields null, which GetOpportunity passes on to
        /// its caller.
        /// </summary>
        private Opp ConvertToOpportunityFromData(OpportunityData data)
        {
            Opp opportunity = null;

            if (data != null)
            {
                opportunity = new Opp()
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
            }
            return opportunity;
        }

        /// <summary>
        /// Null input yields an empty list.
        /// </summary>
        private List<OpportunityListItem> ConvertToOpportunityListFromData(List<OpportunityListItemData> data)
        {
            List<OpportunityListItem> newList = new List<OpportunityListItem>();

            if (data != null)
            {
                foreach (var item in data)
                {
                    // A missing Amount becomes 0. IsMine compares the row owner with the signed-in
                    // user's resource ID. A null RequestID gives RequestId Guid.Empty and
                    // IsOpportunity true; any other value must parse as a Guid, or new Guid throws
                    // FormatException.
                    var listItem = new OpportunityListItem
                    {
                        Id = item.OpportunityID,
                        AccountName = item.AccountName,
                        Amount = item.Amount ?? 0,
                        Currency = item.CurrencyCode,
                        Description = item.Description,
                        EndDate = item.PlannedEndDate,
                        FollowUpDate = item.FollowUpDate,
                        LostDate = item.DealLostDate,
                        WonDate = item.DealWonDate,
                        Status = item.DealStatus,
                        OwnerFullName = item.OwnerName,
                        OwnerId = item.OwnerID,
                        IsMine = item.OwnerID.Equals(_applicationInfo.UserInfo.ResourceId),
                        RequestId = item.RequestID == null ? Guid.Empty : new Guid(item.RequestID),
                        StageDescription = item.StageDescription,
                        IsOpportunity = item.RequestID == null
                    };
                    newList.Add(listItem);
                }
            }
            return newList;
        }

        #endregion
    }
}
