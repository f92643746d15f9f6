/*
 * Fetches sick-leave requests page by page from a Synergy REST list endpoint and maps each row to
 * an AbsenceItem. The constructor reads the request type used as the filter from the
 * SickRequestType setting. When that setting is missing or empty, every fetch returns an empty
 * list without calling the data source. After each fetch, the skip token reported by the data
 * source is kept in _skipToken. GetNextSickLeaveList therefore continues from wherever the most
 * recent GetSickLeaveList or GetNextSickLeaveList call stopped.
 */
using CyveTix.DataSources.Interfaces;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Repositories;
using CyveTix.Synergy.Interfaces;
using TorveDor.Absence.DataModels;
using TorveDor.Absence.Models;
using TorveDor.Request.DataModels;
using TorveDor.Request.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorveDor.Absence.Repositories
{
    public class SickLeaveRepository : BaseRepository, ISickLeaveRepository
    {
        readonly ISynergyDataSource _dataSource;

        /// <summary>
        /// Continuation token from the last request, whether first page or next page; it is
        /// overwritten after every fetch, so calling GetSickLeaveList again restarts paging from
        /// the top.
        /// </summary>
        string _skipToken;

        /// <summary>
        /// Null when the setting is absent or empty; a value that is not an integer makes int.Parse
        /// throw from the constructor.
        /// </summary>
        readonly int? _sickRequestType;

        public SickLeaveRepository(ISynergyDataSource dataSource, IApplicationInfo applicationInfo)
        {
            _dataSource = dataSource;

            if (applicationInfo.SynergySettings["SickRequestType"].Value != null && !string.IsNullOrEmpty(applicationInfo.SynergySettings["SickRequestType"].Value.ToString()))
                _sickRequestType = int.Parse(applicationInfo.SynergySettings["SickRequestType"].Value.ToString());
        }

        public async Task<List<AbsenceItem>> GetSickLeaveList()
        {
            return await GetSickLeaveList(false);
        }

        public async Task<List<AbsenceItem>> GetNextSickLeaveList()
        {
            // With no token stored there is no next page, so this returns an empty list.
            return (string.IsNullOrEmpty(_skipToken)) ? new List<AbsenceItem>() : await GetSickLeaveList(true);
        }

        async Task<List<AbsenceItem>> GetSickLeaveList(bool getNext)
        {
            // Without a configured request type there is nothing to filter on, so the data source
            // is never queried and the result is empty.
            if (_sickRequestType != null)
            {
                // Newest requests first, 20 per page; a first-page request sends an empty skip
                // token so the server starts at the beginning, while a next-page request resumes
                // from the stored token.
                var endPointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/RequestSearchList")
                {
                    OrderBy = "StartDate desc",
                    Filters = new List<IFilter>() {
                        new IntegerFilter("RequestType", _sickRequestType.Value )
                    },
                    Top = 20,
                    SkipToken = (getNext) ? _skipToken : string.Empty
                };

                var data = await _dataSource.GetListAsync<RequestSearchListItemData>(endPointBuilder.Build(), CancellationTokenSource.Token);

                // The token is read from the data source's property rather than from the result,
                // so it reflects what that source recorded for this request.
                _skipToken = _dataSource.SkipToken;

                return ConvertToRequestSearchListFromData(data);
            }

            return new List<AbsenceItem>();
        }

        /// <summary>
        /// Null data yields an empty list; otherwise each row maps to exactly one AbsenceItem, with
        /// nothing filtered out.
        /// </summary>
        List<AbsenceItem> ConvertToRequestSearchListFromData(List<RequestSearchListItemData> data)
        {
            var list = new List<AbsenceItem>();

            if (data != null)
            {
                foreach (var item in data)
                {
                    var reqItems = new AbsenceItem()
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

                    list.Add(reqItems);
                }
            }

            return list;
        }
    }
}
