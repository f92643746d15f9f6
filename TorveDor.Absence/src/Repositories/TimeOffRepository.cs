/*
 * Reads vacation requests, the year-end balance and computed request durations from Synergy. The
 * vacation request type is parsed once, in the constructor. Without it, list calls return empty
 * lists, and duration calls send an empty RequestType. List reads are paged 20 at a time.
 * GetTimeOffList starts again from the first page. GetNextTimeOffList continues from the skip
 * token stored by the previous fetch, so the two share state and must be called in that order.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DryIoc;
using CyveTix.App;
using CyveTix.DataSources.Interfaces;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Repositories;
using CyveTix.Synergy.Interfaces;
using TorveDor.Absence.DataModels;
using TorveDor.Absence.Models;
using TorveDor.Request.DataModels;
using TorveDor.Request.Helpers;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;

namespace TorveDor.Absence.Repositories
{
	public class TimeOffRepository : BaseRepository, ITimeOffRepository, IBaseRepository
	{
		private readonly ISynergyDataSource _dataSource;
		/// <summary>
		/// Stays null when the setting is missing or empty; list queries use this to return early.
		/// </summary>
		private readonly int? _vacationRequestType;

		/// <summary>
		/// Overwritten after every list fetch, including the first page; an empty value means no
		/// further page.
		/// </summary>
		private string _skipToken;

		public TimeOffRepository(ISynergyDataSource synergyDataSource, IApplicationInfo appInfo)
		{
			_dataSource = synergyDataSource;

			var vacationRequestType = appInfo.SynergySettings["VacationRequestType"].Value;
			if (vacationRequestType != null && !string.IsNullOrEmpty(vacationRequestType.ToString()))
				_vacationRequestType = int.Parse(vacationRequestType.ToString());
		}

		public async Task<List<AbsenceItem>> GetTimeOffList()
		{
			return await GetTimeOffList(false);
		}

		/// <summary>
		/// Without a stored token there is no next page to ask for, so this returns an empty list.
		/// </summary>
		public async Task<List<AbsenceItem>> GetNextTimeOffList()
		{
			if (string.IsNullOrEmpty(_skipToken))
				return new List<AbsenceItem>();
			else
				return await GetTimeOffList(true);
		}

		public async Task<TimeOffBalance> GetTimeOffBalance()
		{
			// The process takes an empty input message; the balance depends only on the calling
			// user on the server side.
			var inputMessage = @"{'InputMessage':{}}";

			var result = await _dataSource.ActionPostAsync<TimeOffBalanceData>(
				@"/services/calvetro.action.rest.svc/GetYearEndBalance_Process",
				inputMessage,
				CancellationTokenSource.Token);

			// A null response yields a zeroed balance with a null Unit, not null.
			if (result == null)
				return new TimeOffBalance();

			return new TimeOffBalance
			{
				Balance = result.Balance,
				Unit = result.Unit,
				Year = result.Year
			};
		}

		public async Task<TimeOffDuration> GetTimeOffDuration(DateTime startDate, DateTime endDate, DateTime startTime,
			DateTime endTime)
		{
			// The resource id comes from the current user, not from a parameter.
			var resourceId =
				IoC.Container.Resolve<IApplicationInfo>().UserInfo.ResourceId;
			// Dates go as yyyy-MM-dd and times as 24-hour HH:mm, so an end time of 14:30 is sent
			// as '14:30'. ResourceID is unquoted, and a null request type interpolates to ''.
			var inputMessage =
				$@"{{'InputMessage':{{'RequestType':'{_vacationRequestType}', 'ResourceID': {resourceId}," +
				@"'StartDate':'" + startDate.ToString("yyyy-MM-dd") + @"','EndDate':'" + endDate.ToString("yyyy-MM-dd") + @"'," +
				@"'StartTime':'" + startTime.ToString("HH:mm") + @"','EndTime':'" + endTime.ToString("HH:mm") + @"' } }";
			try
			{
				var result = await _dataSource.ActionPostAsync<TimeOffDurationData>(
					@"/services/calvetro.action.rest.svc/GetRequestDuration_Process",
					inputMessage,
					CancellationTokenSource.Token);

				return new TimeOffDuration
				{
					DaysHours = result.DaysHours,
					Duration = result.Duration
				};
			}
			catch (CalvetroException e)
			{
				return null;
			}
		}

		//--------------------
		// Private methods
		//--------------------

		private async Task<List<AbsenceItem>> GetTimeOffList(bool getNext)
		{
			// Without a configured vacation type, no query runs and the stored skip token is left
			// unchanged.
			if (_vacationRequestType != null)
			{
				//Execute query
				var endpoint = new EndpointBuilder(@"/services/calvetro.entity.rest.svc/RequestSearchList")
				{
					OrderBy = "StartDate desc",
					Filters = new List<IFilter>
					{
						new IntegerFilter("RequestType", _vacationRequestType.Value),
						new IntegerFilter("and", "lt", "DurationInDay", 0) //Do not show Hour requests
					},
					Top = 20,
					SkipToken = getNext ? _skipToken : string.Empty
				};

				var result = await _dataSource.GetListAsync<RequestSearchListItemData>(endpoint.Build(),
					CancellationTokenSource.Token);

				// Read from the shared data source right after this call, so the token belongs to
				// this query's response.
				_skipToken = _dataSource.SkipToken;

				return ConvertToRequestSearchListFromData(result);
			}
			else return new List<AbsenceItem>();
		}

		private List<AbsenceItem> ConvertToRequestSearchListFromData(List<RequestSearchListItemData> result)
		{
			var requestList = new List<AbsenceItem>();
			// A null result gives an empty list; items are copied one for one in the order
			// returned.
			if (result != null)
				foreach (var item in result)
				{
					var requestListItem = new AbsenceItem
					{
						RequestId = item.ID,
						Description = item.Description,
						StartDate = item.StartDate,
						EndDate = item.EndDate,
						DurationInDays = item.DurationInDay,
						DurationInHours = item.DurationInHour,
						StatusId = item.Status,
						StatusDescription = item.StatusDescription
					};

					requestList.Add(requestListItem);
				}

			return requestList;
		}
	}
}
