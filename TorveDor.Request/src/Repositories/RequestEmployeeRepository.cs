/*
 * Fetches pages of employees from a remote data source, either from a recent-people list or by a
 * name search, and maps the returned records to EmployeeListItem objects. First-page calls send no
 * paging token, while the "next" calls send the token kept from the previous response. Every fetch
 * overwrites that one shared token, so a next call continues whichever request ran last and should
 * follow a first-page call of the same kind. When no token is stored, the next methods return an
 * empty list without fetching.
 */
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Repositories;
using TorveDor.Request.DataModels;
using TorveDor.Request.Models;
using SQLite;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TorveDor.Request.Repositories
{
    public class RequestEmployeeRepository : BaseRepository, IRequestEmployeeRepository
    {
        private readonly ISynergyDataSource _dataSource;

        /// <summary>
        /// Paging cursor copied from _dataSource.SkipToken after each fetch. Null or empty means no
        /// further page is known.
        /// </summary>
        private string _skipToken;

        public RequestEmployeeRepository(ISynergyDataSource dataSource)
        {
            _dataSource = dataSource;
        }

        public async Task<List<EmployeeListItem>> GetRecentEmployees()
        {
            return await GetEmployees(false);
        }

        public async Task<List<EmployeeListItem>> GetNextRecentEmployees()
        {
            // No token, for example before any first-page call or after the last page, gives an
            // empty list and no request.
            if (string.IsNullOrEmpty(_skipToken))
                return new List<EmployeeListItem>();
            return await GetEmployees(true);
        }
        

        public async Task<List<EmployeeListItem>> SearchEmployees(string query)
        {
            return await SearchEmployees(query, false);
        }

        public async Task<List<EmployeeListItem>> SearchNextEmployees(string query)
        {
            if (string.IsNullOrEmpty(_skipToken))
                return new List<EmployeeListItem>();
            return await SearchEmployees(query, true);
        }

        private async Task<List<EmployeeListItem>> GetEmployees(bool isNext)
        {
            // Each request asks for at most 20 records; further pages come through the skip token.
            var builder = new EndpointBuilder("/services/calvetro.entity.rest.svc/RecentPeopleList")
            {
                Top = 20
            };

            // Only continuation requests carry the token, so a first-page request always starts
            // the list over.
            if (isNext)
            {
                builder.SkipToken = _skipToken;
            }

            var endpoint = builder.Build();

            var employeesData = await _dataSource.GetListAsync<EmployeeListItemData>(endpoint, CancellationTokenSource.Token);
            // Read straight after the await so that the stored token belongs to this response.
            _skipToken = _dataSource.SkipToken;

            return ConvertToEmployeeListFromData(employeesData);
        }

        /// <summary>
        /// Both overloads map each record the same way, and a null input gives an empty list rather
        /// than throwing.
        /// </summary>
        protected List<EmployeeListItem> ConvertToEmployeeListFromData(TableQuery<EmployeeListItemData> data)
        {
            var items = new List<EmployeeListItem>();

            if (data != null)
            {
                foreach (var item in data)
                {
                    var dataItem = RecentItemFromData(item);
                    items.Add(dataItem);
                }
            }

            return items;
        }

        protected List<EmployeeListItem> ConvertToEmployeeListFromData(List<EmployeeListItemData> data)
        {
            var items = new List<EmployeeListItem>();

            if (data != null)
            {
                foreach (var item in data)
                {
                    var dataItem = RecentItemFromData(item);
                    items.Add(dataItem);
                }
            }

            return items;
        }

        private static EmployeeListItem RecentItemFromData(EmployeeListItemData item)
        {
            return new EmployeeListItem
            {
                Name = item.Name,
                Id = item.ID,
                JobTitle = item.JobTitle
            };
        }

        private static EmployeeListItem RecentItemFromData(TeamListItemData item)
        {
            return new EmployeeListItem
            {
                Name = item.FullName,
                Id = item.ID,
                JobTitle = item.JobTitle
            };
        }

        private async Task<List<EmployeeListItem>> SearchEmployees(string query, bool isNext)
        {
            // Single quotes are doubled so the text stays inside the quoted literal of the
            // substringof filter, and the result is then escaped for the URL; e.g. O'Neil becomes
            // O''Neil before escaping. A null query throws here.
            query = System.Uri.EscapeDataString(query.Replace("'", "''"));

            // Select limits the response to the three fields that
            // ConvertToEmployeeListItemFromData reads. The filters pass in order with their
            // "and"/"or" connectives: status A, resource type E, C, T or S, and a full name
            // containing the query.
            var builder = new EndpointBuilder("/services/calvetro.entity.rest.svc/Resource")
            {
                Top = 20,
                Select = new List<string>
                {
                    "ID",
                    "FullName",
                    "JobTitleDescription"
                },
                Filters = new List<IFilter>
                {
                    new StringFilter("Status", "A"),
                    new StringFilter("and", "ResourceType", "E"),
                    new StringFilter("or", "ResourceType", "C"),
                    new StringFilter("or", "ResourceType", "T"),
                    new StringFilter("or", "ResourceType", "S"),
                    new BoolFilter("and", $"substringof('{query}', FullName)", true)
                }
            };

            if (isNext)
            {
                builder.SkipToken = _skipToken;
            }

            var endpoint = builder.Build();

            var employeesData = await _dataSource.GetListAsync<EmployeeData>(endpoint, CancellationTokenSource.Token);
            _skipToken = _dataSource.SkipToken;

            return employeesData.Select(ConvertToEmployeeListItemFromData).ToList();
        }

        /// <summary>
        /// The search endpoint returns JobTitleDescription, which is stored as JobTitle to match
        /// the items from the recent list.
        /// </summary>
        private EmployeeListItem ConvertToEmployeeListItemFromData(EmployeeData data)
        {
            return new EmployeeListItem
            {
                Id = data.ID,
                Name = data.FullName,
                JobTitle = data.JobTitleDescription
            };
        }
    }
}
