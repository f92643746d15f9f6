/*
 * Reads and updates opportunity records through REST endpoints of a data source, and turns the
 * returned data objects into app models. Each read builds an endpoint from filters and an
 * ordering, fetches through the data source with the shared cancellation token, and passes the
 * result to a converter that yields an empty list or null when nothing came back. The paged owner
 * lists and the history lists share one cursor field. A first-page call resets that cursor, and
 * each following next-page call continues from whatever the most recent fetch stored. Updates send
 * a hand-built single-quoted body as a merge.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using CyveTix.Helpers;
using CyveTix.DataSources.Interfaces;
using CyveTix.Repositories;
using CyveTix.Synergy.Interfaces;
using Calvetro.Synergy.DataModels;
using Calvetro.Synergy.Helpers.Enums;
using Calvetro.Synergy.Models;

namespace Calvetro.Synergy.Repositories
{
    /// <summary>
    /// This class represents the opportunity repository, it communicates with the platform.
    /// </summary>
    public class OpportunityRepository : BaseRepository, IOpportunityRepository
    {
        #region variables

        /// <summary>
        /// Paging cursor taken from the data source after every paged fetch. It is shared by the
        /// list and history calls, so a next-page call continues from whichever of the two fetched
        /// last.
        /// </summary>
        string _skipToken;

		readonly ISynergyDataSource _dataSource;
		readonly IApplicationInfo _applicationInfo;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="OpportunityRepository"/> class.
        /// </summary>
        /// <param name="dataSource">Data source.</param>
        /// <param name="applicationInfo">Application info.</param>
        public OpportunityRepository(ISynergyDataSource dataSource, IApplicationInfo applicationInfo)
        {
            _dataSource = dataSource;
            _applicationInfo = applicationInfo;
        }

        #endregion

        #region ICompetitorRepository implementation

        /// <summary>
        /// Get the list of competitors for a specific opportunity.
        /// </summary>
        /// <returns>The competitor list.</returns>
        /// <param name="id">Opportunity ID.</param>
        public async Task<List<CompetitorListItem>> GetCompetitorList(int id)
        {
            // Only rows of type "C" for the given opportunity are returned, sorted by account
            // name.
            var eb = new EndpointBuilder("/services/calvetro.entity.rest.svc/OpportunityAccount")
            {
                Filters = new List<IFilter> { new IntegerFilter("OpportunityID", id), new StringFilter("and", "Type", "C") },
                OrderBy = "AccountName"
            };

            // A null result is turned into an empty list by the converter.
            var data = await _dataSource.GetListAsync<CompetitorListItemData>(eb.Build(), CancellationTokenSource.Token);
            return ConvertToCompetitorListFromData(data);
        }

        #endregion

        #region IOpportunityRepository implementation

        /// <summary>
        /// Returns an empty list when the previous page left no cursor.
        /// </summary>
        public async Task<List<OpportunityListItem>> GetNextOpportunityList(string sortOption)
        {
            return await GetOpportunityList(sortOption, true, false);
        }

        /// <summary>Gets the opportunity.</summary>
        /// <param name="id">Id</param>
        /// <filterpriority>1</filterpriority>
        public async Task<Opportunity> GetOpportunity(int id)
        {
            // The GetActiveRequestID filter asks for the active request ID, which the converter
            // copies into the model.
            var eb = new EndpointBuilder("/services/calvetro.entity.rest.svc/Opportunity");
            eb.Filters.Add(new IntegerFilter("ID", id));
            eb.Filters.Add(new BoolFilter("and", "GetActiveRequestID", true));

            var data = await _dataSource.GetEntityAsync<OpportunityData>(eb.Build(), CancellationTokenSource.Token);
            // Yields null when the data source returns no entity.
            return ConvertToOpportunityFromData(data);
        }

        /// <summary>Gets the opportunity history.</summary>
        /// <param name="sortOption">Sort option</param>
        /// <filterpriority>1</filterpriority>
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
            return await GetOpportunityList(sortOption, false, false);
        }

        /// <summary>
        /// Builds one page of at most 20 open deals ("U") owned by the current user. The date
        /// cutoff is the first day of the previous month: for any day in March it is the first of
        /// February, and AddMonths keeps month-end days such as the 31st in the right month. Lists
        /// keep deals whose sortOption date is after the cutoff, and history keeps deals whose date
        /// is before it. The same sortOption names both the filtered date field and the descending
        /// sort key.
        /// </summary>
        async Task<List<OpportunityListItem>> GetOpportunityList(string sortOption, bool isNext, bool isHistory)
        {
            var now = DateTime.Now;
            var temp = now.AddMonths(-1);
            var firstDayOfPreviousMonth = new DateTime(temp.Year, temp.Month, 1);
			
            var eb = new EndpointBuilder("/services/calvetro.entity.rest.svc/OpportunityList")
            {
                Top = 20,
                Filters = new List<IFilter>
                {
                    new IntegerFilter("OwnerID", _applicationInfo.UserInfo.ResourceId),
                    new StringFilter("and", "DealStatus", "U"),
                    new DateFilter("and", isHistory ? "lt" : "gt", sortOption, firstDayOfPreviousMonth)
                },
                OrderBy = sortOption + " desc"
            };

            // The extra filter is sent only for history requests and only when the server version
            // is above this threshold.
            if(isHistory && _applicationInfo.ServerInfo.ServerVersion > 253.1)
            {
                eb.Filters.Add(new BoolFilter("and", "IncludeEmptyDates", true));
            }

            // The first page never sends a cursor, which starts paging over. A next page without
            // a cursor would return the first page again, so nothing is fetched.
            if (isNext)
            {
                if (string.IsNullOrEmpty(_skipToken))
                    return new List<OpportunityListItem>();
                eb.SkipToken = _skipToken;
            }

            var data = await _dataSource.GetListAsync<OpportunityListItemData>(eb.Build(), CancellationTokenSource.Token);
            // The cursor is replaced after every fetch, so a missing cursor in the response makes
            // the next next-page call return an empty list.
            _skipToken = _dataSource.SkipToken;

            return ConvertToOpportunityListFromData(data);
        }

        /// <summary>Gets the list of Opportunities for a specific Account.</summary>
        /// <returns>The list of Opportunities.</returns>
        /// <param name="accountId">Account ID.</param>
        /// <param name="groupBy">Deal status of the Opportunities.</param>
        async Task<List<OpportunityListItem>> IOpportunityRepository.GetOpportunityListForAccount(
            Guid accountId,
            OpportunityStatus groupBy)
        {
            // Sorted with lost deals first (newest first), then won deals (newest first), then
            // planned end dates in ascending order.
            var eb = new EndpointBuilder("/services/calvetro.entity.rest.svc/OpportunityList")
            {
                Filters = new List<IFilter> { new GuidFilter("AccountID", accountId) },
                OrderBy = "DealLostDate desc, DealWonDate desc, PlannedEndDate asc"
            };

            // Adds the deal status filter for the chosen group; other values add none, so every
            // status comes back.
            SetDealStatusQuery(groupBy, ref eb);
            var data = await _dataSource.GetListAsync<OpportunityListItemData>(eb.Build(), CancellationTokenSource.Token);
            return ConvertToOpportunityListFromData(data);
        }

        /// <summary>Gets a list of Opportunities for a specific person.</summary>
        /// <returns>The list of Opportunities.</returns>
        /// <param name="personId">Person ID.</param>
        /// <param name="groupBy">Deal status of the Opportunities.</param>
        async Task<List<OpportunityListItem>> IOpportunityRepository.GetOpportunityListForPerson(
            int personId,
            OpportunityStatus groupBy)
        {
            var eb = new EndpointBuilder("/services/calvetro.entity.rest.svc/OpportunityList")
            {
                Filters = new List<IFilter> { new IntegerFilter("OwnerID", personId) },
                OrderBy = "DealLostDate desc, DealWonDate desc, PlannedEndDate asc"
            };

            SetDealStatusQuery(groupBy, ref eb);
            var data = await _dataSource.GetListAsync<OpportunityListItemData>(eb.Build(), CancellationTokenSource.Token);
            return ConvertToOpportunityListFromData(data);
        }

        /// <summary>
        /// Lost is expressed as "neither W nor U" through two not-equal filters, so any status
        /// other than won or open counts as lost.
        /// </summary>
        private void SetDealStatusQuery(OpportunityStatus groupBy, ref EndpointBuilder eb)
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
        /// Gets the reasons leading to a lost opportunity.
        /// </summary>
        /// <returns>The reasons lost.</returns>
        async Task<List<ReasonLostListItem>> IOpportunityRepository.GetReasonsLost()
        {
            var eb = new EndpointBuilder("/services/calvetro.entity.rest.svc/OpportunityReason")
            {
                OrderBy = "Description"
            };

            var data = await _dataSource.GetListAsync<ReasonListItemData>(eb.Build(), CancellationTokenSource.Token);
            var list = new List<ReasonLostListItem>();

            // A null response gives an empty list instead of throwing.
            foreach (var item in data ?? new List<ReasonListItemData>())
            {
                var model = new ReasonLostListItem
                {
                    Code = item.Code,
                    Description = item.Description
                };

                list.Add(model);
            }

            return list;
        }

        /// <summary>
        /// Updates the opportunity on the platform.
        /// </summary>
        /// <param name="opportunity">The Opportunity to update.</param>
        public async Task UpdateOpportunity(Opportunity opportunity)
        {
            // The opportunity ID is put into the entity key of the URL, so the merge targets that
            // single record.
            var eb = new EndpointBuilder($"/services/calvetro.entity.rest.svc/Opportunity({opportunity.Id})");

            // Missing dates are sent as the bare literal null. Set dates are quoted as
            // year-month-day, so the server receives the date without its time.
            string plannedEndDate = opportunity.PlannedEndDate == null ? "null" : $"'{opportunity.PlannedEndDate.Value:yyy-MM-dd}'";
            string followUpDate = opportunity.FollowUpDate == null ? "null" : $"'{opportunity.FollowUpDate.Value:yyy-MM-dd}'";

            string body = "{";
            if (opportunity.Remarks != null)
            {
                // Backslashes are doubled before quotes are escaped. In the other order, the
                // backslash added before each quote would be doubled again. Example: O'Neil
                // becomes O\'Neil.
                body += "'Remarks':'" + opportunity.Remarks.Replace("\\", "\\\\").Replace("'", "\\'") + "',";
            }
            else
            {
                // A null Remarks is sent as an empty string, which sets the field to empty and
                // does not leave it out.
                body += "'Remarks':'',";
            }

            if (opportunity.Description != null)
            {
                body += "'Description': '" + opportunity.Description.Replace("\\", "\\\\").Replace("'", "\\'") + "',";
            }
            else
            {
                body += "'Description': '',";
            }

			// A fixed "." decimal separator keeps the number readable whatever the device culture
			// is, so 1234,5 under a comma culture is sent as 1234.5.
			body += "'PlannedAmountFC': " + opportunity.PlannedAmountFC.ToString(new NumberFormatInfo { NumberDecimalSeparator = "." }) + ",";
            
            body += "'PlannedEndDate': " + plannedEndDate + ",";
            body += "'FollowUpDate': " + followUpDate + ",";
            // DealStatus and the lost-reason fields below are included only when non-empty. Empty
            // values leave those properties out of the merge.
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

            // Currency is always written and comes last without a trailing comma, so the closing
            // brace produces a well-formed body.
            body += "'Currency': '" + opportunity.Currency + "'";

            body += "}";

            await _dataSource.MergeAsync(eb.Build(), body, CancellationTokenSource.Token);
        }

		/// <summary>
		/// Sends a log message naming the Opportunity entity and the ID as a string value. Being
		/// async void, it returns to the caller before the send completes.
		/// </summary>
		public async void RegisterOpportunityOpened(int id)
		{
			string body = "{ 'InputMessage': { 'Entity':'Opportunity', 'Value':'" + id + "'} }";
			await _dataSource.SendBacoAppLogAsync(body);
		}

        #endregion

        #region Conversion methods

        /// <summary>
        /// Copies only the account ID and account name of each competitor row.
        /// </summary>
        List<CompetitorListItem> ConvertToCompetitorListFromData(List<CompetitorListItemData> list)
        {
            var model = new List<CompetitorListItem>();

            if (list != null)
            {
                foreach (var data in list)
                {
                    var resource = new CompetitorListItem
                    {
                        AccountId = data.AccountID,
                        AccountName = data.AccountName
                    };

                    model.Add(resource);
                }
            }

            return model;
        }

        /// <summary>
        /// Copies the entity field by field. FollowUpDate and the lost-reason fields come along, so
        /// UpdateOpportunity can send them back.
        /// </summary>
        Opportunity ConvertToOpportunityFromData(OpportunityData data)
        {
            Opportunity opport = null;
            if (data != null)
            {
                opport = new Opportunity();

                opport.Id = data.ID;
                opport.StageDescription = data.StageDescription;
                opport.Description = data.Description;
                opport.PlannedEndDate = data.PlannedEndDate;
                opport.Currency = data.Currency;
                opport.PlannedAmountFC = data.PlannedAmountFC;
                opport.AccountID = data.AccountID;
                opport.AccountName = data.AccountName;
                opport.AccountType = data.AccountType;
                opport.Owner = data.Owner;
                opport.DealStatus = data.DealStatus;
                opport.Remarks = data.Remarks;
                opport.DealLostDate = data.DealLostDate;
                opport.DealWonDate = data.DealWonDate;
                opport.FollowUpDate = data.FollowUpDate;
                opport.ActiveRequestID = data.ActiveRequestID;
                opport.LostReason = data.LostReason;
                opport.LostReasonDescription = data.LostReasonDescription;
                opport.LostTo = data.LostTo;
                opport.LostToName = data.LostToName;
            }

            return opport;
        }

        /// <summary>
        /// Maps list rows to models, giving an empty list for null input.
        /// </summary>
        List<OpportunityListItem> ConvertToOpportunityListFromData(List<OpportunityListItemData> data)
        {
            var model = new List<OpportunityListItem>();

            if (data != null)
            {
                foreach (var item in data)
                {
                    // A null Amount becomes 0. Rows without a RequestID are plain opportunities
                    // with Guid.Empty as RequestId. Rows with one are parsed as a Guid, and a
                    // malformed string throws a FormatException. IsMine compares the owner with
                    // the current user's resource ID.
                    var opportunity = new OpportunityListItem
                    {
                        Id = item.OpportunityID,
                        AccountName = item.AccountName,
                        Amount = item.Amount.GetValueOrDefault(),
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
                    model.Add(opportunity);
                }
            }

            return model;
        }

        #endregion
    }
}
