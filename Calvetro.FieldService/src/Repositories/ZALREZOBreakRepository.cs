/*
 * Looks up a resource's break hour type and the division a resource belongs to, both through the
 * field service data source. GetBreakItem asks for at most one break row for the resource and,
 * failing that, one for a division. GetCompanyNr reads the Division field of the user info row for
 * a resource, the same field GetBreakItem's fallback filters on. Both methods return an empty
 * string when no row comes back.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveTix.Helpers;
using CyveTix.Repositories;
using CyveTix.Synergy.Interfaces;
using Calvetro.FieldService.DataModels.Services;
using Calvetro.FieldService.DataSources;

namespace Calvetro.FieldService.Repositories
{
    public class ZALREZOBreakRepository : BaseRepository, IZALREZOBreakRepository
    {
        private readonly IFieldServiceDataSoure _fieldServiceDataSource;

        public ZALREZOBreakRepository(IFieldServiceDataSoure fieldServiceDataSource, IApplicationInfo appInfo) {
            _fieldServiceDataSource = fieldServiceDataSource;
        }
        /// <summary>
        /// Returns the HourType of the single row picked, using the local Endpoint helper so both
        /// queries share the same entity, Top = 1 and selected fields and differ only in filter and
        /// ordering.
        /// </summary>
        public async Task<string> GetBreakItem(int resourceID, string companyNr)
        {
            // A row for the resource itself is looked up first; only when none exists are the
            // division's rows used, ordered by Resource ascending so a division-wide row comes first.
            string Endpoint(IFilter filter, string orderBy) => new EndpointBuilder("/services/calvetro.entity.rest.svc/CSAEC2SMSBreak")
            {
                Top = 1,
                Filters = new List<IFilter>()
                {
                    filter
                },
                Select = new List<string>()
                {
                    "Resource",
                    "HourType",
                },
                OrderBy = orderBy,
                
            }.Build();
            // With Top = 1 and an equality filter on Resource, the ordering here only chooses
            // among rows for that same resource.
            var result = await _fieldServiceDataSource.GetListAsync<ZALREZOSVBreakItem>(Endpoint(new IntegerFilter("", "eq", "Resource", resourceID), "Resource desc"), CancellationTokenSource.Token);

            // A null list and an empty list both count as no match, so the division query runs in
            // either case.
            if (result == null || result.Count == 0)
            {
                result = await _fieldServiceDataSource.GetListAsync<ZALREZOSVBreakItem>(Endpoint(new StringFilter("", "eq", "Division", companyNr), "Resource asc"), CancellationTokenSource.Token);
            }

            // The check is repeated because the fallback query can also come back null or empty.
            if (result != null && result.Count > 0)
            {
                return result[0].HourType;
            }

            // An empty string rather than null is what callers get when neither query finds a row.
            return "";
        }

        /// <summary>
        /// Fetches one user info row matching ResID and returns its Division, or an empty string
        /// when there is none.
        /// </summary>
        public async Task<string> GetCompanyNr(int resourceID)
        {
            var endpoint = new EndpointBuilder("/services/calvetro.entity.rest.svc/CSAEC2SMSUserInfo")
            {
                Top = 1,
                Filters = new List<IFilter>()
                {
                    new IntegerFilter("", "eq", "ResID", resourceID)
                },
                Select = new List<string>()
                {
                    "Division",
                }
            }.Build();
            var result = await _fieldServiceDataSource.GetListAsync<ZALREZOSVUserInfo>(endpoint, CancellationTokenSource.Token);

            if (result != null && result.Count > 0)
            {
                return result[0].Division;
            }

            return "";
        }

    }
}
