/*
 * Fetches people records from a REST entity service and turns the returned data models into the
 * app's detail and list items. GetEmployee reads one record by ID. The recent, search and team
 * queries each build an EndpointBuilder request, pass it to the Synergy data source with the
 * inherited cancellation token, and then copy the data source's SkipToken into the one shared
 * field. The next-page variants send that field back, so a next-page call continues whichever list
 * query ran last. Profile picture upload and the opened-person log go to other services and do not
 * touch the paging state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Repositories;
using CyveTix.Synergy.Interfaces;
using TorveDor.Employee.DataModels;
using TorveDor.Employee.Models;

namespace TorveDor.Employee.Repositories
{
    /// <summary>
    /// The repository holds a single skip token, so calls for the recent list, for search and for a
    /// team all share it. A next-page call continues whichever of these ran last.
    /// </summary>
    public class EmployeeRepository : BaseRepository, IEmployeeRepository
    {
        private readonly ISynergyDataSource _dataSource;
        private readonly ISynergyConnection _connection;
        private readonly IApplicationInfo _appInfo;
        private readonly IExternalDataSource _externalDataSource;

        /// <summary>
        /// Overwritten after every list call with whatever the data source then reports. A null or
        /// empty value makes both next-page paths return an empty list without sending a request.
        /// </summary>
        private string _skipToken;

        public EmployeeRepository(IApplicationInfo applicationinfo, ISynergyDataSource dataSource, IExternalDataSource externalDataSource, ISynergyConnection connection)
        {
            _appInfo = applicationinfo;
            _externalDataSource = externalDataSource;
            _dataSource = dataSource;
            _connection = connection;
        }

        public async Task<bool> UploadProfilePicture(string fileName, Stream file, int resid, IUploadProgress progressListener)
        {
            // Servers older than 502 are not asked to upload, and the call reports false.
            if (_appInfo.ServerVersion >= 502)
            {
                // The resource id goes in the query string, and the call returns the data source's
                // own success result.
                return await _externalDataSource.PostSingleImageDataAsync($"api/files/uploadprofileimage?resid={resid}", fileName,
                    file, progressListener,
                    CancellationTokenSource.Token);
            }

            return false;
        }

        /// <summary>
        /// Async void means the caller cannot await this call, and any failure in it is not
        /// returned to the caller.
        /// </summary>
        public async void RegisterEmployeeOpened(int id)
        {
            // Doubled braces are literal braces in the interpolated string. Because id is an int,
            // no quoting is needed. For example, id 42 gives { "InputMessage": {
            // "Entity":"Resource", "Value":"42"} }.
            var message = $"{{ \"InputMessage\": {{ \"Entity\":\"Resource\", \"Value\":\"{id}\"}} }}";
            await _dataSource.SendBacoAppLogAsync(message);
        }

        public async Task<EmployeeItem> GetEmployee(int resId)
        {
            // The Select list limits the reply to the fields that EmployeeItemFromData copies, and
            // the single ID filter narrows the result to one record.
            var endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/Resource")
            {
                Select = new List<string> { "ID", "FullName", "JobTitleDescription", "PhoneWork", "PhoneWorkMobile", "EmailWork", "SubordinatesCount",
                                            "ManagerID", "ManagerFullName", "ModifiedDate", "Language", "ManagerJobTitleDescription" },
                Filters = new List<IFilter>
                {
                    new IntegerFilter("ID", resId),
                }
            };
            var data = await _dataSource.GetEntityAsync<EmployeeData>(endpointBuilder.Build(), CancellationTokenSource.Token);
            // If no record comes back, the caller gets null rather than an exception.
            return EmployeeItemFromData(data);
        }

        public async Task<List<EmployeeListItem>> GetRecentEmployees()
        {
            return await GetEmployees(false);
        }

        public async Task<List<EmployeeListItem>> GetNextRecentEmployees()
        {
            return await GetEmployees(true);
        }

        public async Task<List<EmployeeListItem>> GetTeam(int personId)
        {
            // Members must have the given manager and status A, and a type of E, C, T or S. The
            // bracket filters group the or terms, so each type still has to pass the manager and
            // status tests.
            var endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/SubordinatesList")
            {
                Filters = new List<IFilter>
                {
                    new IntegerFilter("Manager", personId),
                    new StringFilter("and", "employee_Status", "A"),
                    new OpenBracketFilter("and"),
                    new StringFilter("employee_Type", "E"),
                    new StringFilter("or", "employee_Type", "C"),
                    new StringFilter("or", "employee_Type", "T"),
                    new StringFilter("or", "employee_Type", "S"),
                    new CloseBracketFilter()
                }
            };
            var data = await _dataSource.GetListAsync<TeamListItemData>(endpointBuilder.Build(), CancellationTokenSource.Token);
            // The skip token is stored here too, so a later next-page call will continue from this
            // team query.
            _skipToken = _dataSource.SkipToken;
            // A null list from the data source becomes an empty list here.
            return ConvertToEmployeeListFromTeamData(data);
        }

        public async Task<List<EmployeeListItem>> SearchEmployees(string query)
        {
            return await SearchEmployees(query, false);
        }

        public async Task<List<EmployeeListItem>> SearchNextEmployees(string query)
        {
            return await SearchEmployees(query, true);
        }
        
        private async Task<List<EmployeeListItem>> GetEmployees(bool isNext)
        {
            // The page size of 20 must match the end-of-list check in EmployeeListViewModel.
            var endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/RecentPeopleList")
            {
                Top = 20
            };
            if (isNext)
            {
                // A next page uses the token saved by the previous list call. Without it there is
                // no next page.
                if (string.IsNullOrEmpty(_skipToken))
                {
                    return new List<EmployeeListItem>();
                }
                endpointBuilder.SkipToken = _skipToken;
            }

            _connection.AccessToken = string.Empty;

            // The token is read from the data source only after the await, so it belongs to this
            // request.
            var data = await _dataSource.GetListAsync<EmployeeListItemData>(endpointBuilder.Build(), CancellationTokenSource.Token);
            _skipToken = _dataSource.SkipToken;
            return ConvertToEmployeeListFromData(data);
        }

        /// <summary>
        /// Null input gives an empty list. Each item is converted by the TeamListItemData overload
        /// of RecentItemFromData, chosen by argument type.
        /// </summary>
        protected List<EmployeeListItem> ConvertToEmployeeListFromTeamData(List<TeamListItemData> data)
        {
            var teamMembers = new List<EmployeeListItem>();
            if (data != null)
            {
                foreach (var teamItem in data)
                {
                    var teamMember = RecentItemFromData(teamItem);
                    teamMembers.Add(teamMember);
                }
            }

            return teamMembers;
        }

        /// <summary>
        /// Same shape as the team conversion, but it uses the EmployeeListItemData overload.
        /// </summary>
        protected List<EmployeeListItem> ConvertToEmployeeListFromData(List<EmployeeListItemData> data)
        {
            var employees = new List<EmployeeListItem>();
            if (data != null)
            {
                foreach (var employeeItem in data)
                {
                    var employee = RecentItemFromData(employeeItem);
                    employees.Add(employee);
                }
            }

            return employees;
        }

        /// <summary>
        /// Recent-list data carries the name in Name.
        /// </summary>
        private static EmployeeListItem RecentItemFromData(EmployeeListItemData item)
        {
            return new EmployeeListItem
            {
                Name = item.Name,
                Id = item.ID,
                JobTitle = item.JobTitle
            };
        }

        /// <summary>
        /// Team data carries the name in FullName, so a separate overload is needed to fill the
        /// same EmployeeListItem.
        /// </summary>
        private static EmployeeListItem RecentItemFromData(TeamListItemData item)
        {
            return new EmployeeListItem
            {
                Name = item.FullName,
                Id = item.ID,
                JobTitle = item.JobTitle
            };
        }

        /// <summary>
        /// Returns null when the data is null, so GetEmployee callers must check for null.
        /// </summary>
        private EmployeeItem EmployeeItemFromData(EmployeeData data)
        {
            EmployeeItem item = null;
            if (data != null)
            {
                item = new EmployeeItem
                {
                    Id = data.ID,
                    Name = data.FullName,
                    JobTitle = data.JobTitleDescription,
                    EmailAddress = data.EmailWork,
                    PhoneNumber = data.PhoneWork,
                    MobilePhoneNumber = data.PhoneWorkMobile,
                    ManagerId = data.ManagerId,
                    ManagerFullName = data.ManagerFullName,
                    Language = data.Language,
                    SubordinatesCount = data.SubordinatesCount,
                    ModifiedDate = data.ModifiedDate,
                    ManagerJobTitle = data.ManagerJobTitleDescription
                };
            }

            return item;
        }

        private async Task<List<EmployeeListItem>> SearchEmployees(string query, bool isNext)
        {
            // Quotes are doubled so the term stays inside the quoted filter literal, then the
            // result is URL-escaped. For example, O'Brien becomes O''Brien before escaping.
            query = Uri.EscapeDataString(query.Replace("'", "''"));
            // The status and type tests match the team query, but this endpoint calls the fields
            // Status and ResourceType. The escaped term is placed inside substringof, so a match
            // anywhere in FullName counts.
            var endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/Resource")
            {
                Top = 20,
                Select = new List<string> { "ID", "FullName", "JobTitleDescription" },
                Filters = new List<IFilter>
                {
                    new StringFilter("Status", "A"),
                    new OpenBracketFilter("and"),
                    new StringFilter("ResourceType", "E"),
                    new StringFilter("or", "ResourceType", "C"),
                    new StringFilter("or", "ResourceType", "T"),
                    new StringFilter("or", "ResourceType", "S"),
                    new CloseBracketFilter(),
                    new BoolFilter("and", $"substringof('{query}', FullName)", true)
                }
            };

            if (isNext)
            {
                // As in GetEmployees, a missing token means there is no further page, and the
                // result is empty.
                if (string.IsNullOrEmpty(_skipToken))
                {
                    return new List<EmployeeListItem>();
                }
                endpointBuilder.SkipToken = _skipToken;
            }
            var data = await _dataSource.GetListAsync<EmployeeData>(endpointBuilder.Build(), CancellationTokenSource.Token);
            // Search stores its token in the same field as the other lists, so a recent-list call
            // between two search pages would change where the search continues.
            _skipToken = _dataSource.SkipToken;

            // A null result here would throw, unlike the other list conversions, which return an
            // empty list.
            return data.Select(ConvertToEmployeeListItemFromData).ToList();
        }

        /// <summary>
        /// Only ID, FullName and JobTitleDescription are copied, which matches the three fields
        /// selected in the search request.
        /// </summary>
        private EmployeeListItem ConvertToEmployeeListItemFromData(EmployeeData data)
        {
            return new EmployeeListItem
            {
                Id = data.ID,
                Name = data.FullName,
                JobTitle = data.JobTitleDescription,
            };
        }
    }
}
