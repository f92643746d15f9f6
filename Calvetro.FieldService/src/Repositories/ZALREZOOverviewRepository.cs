/*
 * Fetches one resource's hour entries for a single day from the job detail entity, twenty rows per
 * request, and turns each row into a to-do item model. The data source's skip token is saved after
 * every request, so a call with isNext set continues from where the previous call on this same
 * instance stopped, while a call without it starts from the first page. Each call overwrites the
 * saved token, whichever page it fetched.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveTix.Helpers;
using CyveTix.Repositories;
using CyveTix.Synergy.Interfaces;
using Calvetro.FieldService.DataModels.Services;
using Calvetro.FieldService.DataSources;
using Calvetro.FieldService.Models;
using System;

namespace Calvetro.FieldService.Repositories
{
    public class ZALREZOOverviewRepository : BaseRepository, IZALREZOOverviewRepository
    {
        private readonly IFieldServiceDataSoure _fieldServiceDataSource;
        /// <summary>
        /// Continuation token from the last request; it is shared by all calls on this instance, so
        /// a listing should begin with isNext false before any isNext call.
        /// </summary>
        private string _skipToken;
        public ZALREZOOverviewRepository(IFieldServiceDataSoure fieldServiceDataSource, IApplicationInfo appInfo)
        {
            _fieldServiceDataSource = fieldServiceDataSource;
        }

        public async Task<List<ZALREZOToDoItem>> GetHourOverview(int resourceID, DateTime date, bool isNext)
        {
            // The date window runs from midnight of the given day to midnight of the next, so a
            // date at 14:30 gives StartDate at or after 00:00 that day and EndDate at or before
            // 00:00 the following day; the time of day passed in has no effect.
            var endpoint = new EndpointBuilder(
              "/services/calvetro.entity.rest.svc/CSAEC2SMSJobDetail")
            {
                Top = 20,
                Filters = new List<IFilter>()
              {
                      new StringFilter(string.Empty, "eq", "EntryType", "H"),
                      new IntegerFilter("and", "eq", "ResourceID", resourceID),
                      new DateFilter("and", "ge", "StartDate", date.Date),
                      new DateFilter("and", "le", "EndDate", date.Date.AddDays(1))
                  },
                Select = new List<string>()
              {
                  "ActualRealization",
                  "Quantity",
                  "ItemCode",
                  "ActivityDescription",
                  "RequestHID",
                  "RequestDescription",
                  "StartDate",
                  "EndDate",
                  "RequestTextFreeField5",
                  "RequestTextFreeField6",
                  "RequestTextFreeField11"
              },
                OrderBy = "StartDate"
            };

            // When isNext is false the token stays unset and the request starts at the first page.
            if (isNext)
                endpoint.SkipToken = _skipToken;

            var result =
                await _fieldServiceDataSource.GetListAsync<ZALREZOSVToDoItem>(endpoint.Build(),
                                                                               CancellationTokenSource.Token);
            // Saved after the request so the next isNext call can hand it back to the endpoint.
            _skipToken = _fieldServiceDataSource.SkipToken;
            return HandleHourOverviewList(result);
        }

        /// <summary>
        /// A null result gives an empty list, so callers always receive a list.
        /// </summary>
        private List<ZALREZOToDoItem> HandleHourOverviewList(List<ZALREZOSVToDoItem> result)
        {
            List<ZALREZOToDoItem> newList = new List<ZALREZOToDoItem>();

            if (result != null)
            {
                foreach (ZALREZOSVToDoItem zalrezosvToDoItem in result)
                {
                    newList.Add(new ZALREZOToDoItem(zalrezosvToDoItem));
                }
            }

            return newList;
        }

    }
}
