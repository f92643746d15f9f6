/*
 * Fetches projects, child projects, search hits and project members from REST entity services
 * through the injected data source and turns the returned rows into app models. Each query builds
 * its URL with EndpointBuilder, awaits the data source with the CancellationTokenSource token and
 * passes the rows to a private mapping method. The three paged list queries ask for twenty rows a
 * page and share one stored skip token. The data source exposes that token after each list call,
 * and the next page request sends it back.
 */
using CyveTix.App.Controls.ViewModels;
using CyveTix.DataSources.Interfaces;
using System.Threading.Tasks;
using System.Collections.Generic;
using TorveDor.Project.Models;
using System;
using TorveDor.Project.DataModels;
using CyveTix.Helpers;
using System.Linq;
using System.Web;
using CyveTix.Repositories;

namespace TorveDor.Project.Repositories
{
    public class ProjectRepository : BaseRepository, IProjectRepository
    {
        public TitlebarViewModel Titlebar { get; set; }
        private readonly ISynergyDataSource _dataSource;
        /// <summary>
        /// Last skip token read from the data source after a paged list call. GetChildProjects,
        /// SearchProject and GetPersonalProjectList all write it, so a call with isNext must follow
        /// the first page of the same query, with no other paged query in between. An empty token
        /// makes an isNext call return an empty list.
        /// </summary>
        private string _skipToken;

        public ProjectRepository(ISynergyDataSource dataSource)
        {
            _dataSource = dataSource;
        }

        /// <summary>
        /// Sends a usage log entry that names the opened project; for identifier P100 the body is {
        /// "InputMessage": { "Entity":"Project", "Value":"P100"} }. The method is async void, so
        /// callers cannot await it.
        /// </summary>
        public async void RegisterProjectOpened(string identifier)
        {
            string json = "{ \"InputMessage\": { \"Entity\":\"Project\", \"Value\":\"" + identifier + "\"} }";
            await _dataSource.SendBacoAppLogAsync(json);
        }

        /// <summary>
        /// Looks up one project by number, URL-encoded into a string filter, and maps the single
        /// entity returned; a null response gives a null ProjectItem.
        /// </summary>
        public async Task<ProjectItem> GetProject(string projectNumber)
        {
            var endpoint = new EndpointBuilder("/services/calvetro.entity.rest.svc/Project")
            {
                Filters = new List<IFilter>
                {
                    new StringFilter("ProjectNumber", HttpUtility.UrlEncode(projectNumber))
                },
                OrderBy = "ProjectNumber"
            }.Build();

            var response = await _dataSource.GetEntityAsync<ProjectData>(endpoint, CancellationTokenSource.Token);
            return ProjectItemFromData(response);
        }

        /// <summary>
        /// Returns null for null data. Otherwise it copies the detail fields, turns a null Member
        /// into false and a null ProjectManager into 0, and fills both Status and StatusDescription
        /// from data.Status.
        /// </summary>
        private ProjectItem ProjectItemFromData(ProjectData data)
        {
            ProjectItem item = null;

            if (data != null)
            {
                item = new ProjectItem();
                item.Member = data.Member ?? false;
                item.CustomerCode = data.CustomerCode;
                item.CustomerCountry = data.CustomerCountry;
                item.CustomerID = data.CustomerID;
                item.Memo = data.Memo;
                item.CustomerName = data.CustomerName;
                item.MemberJobTitle = data.MemberJobTitle;
                item.Type = data.Type;
                item.ParentProject = data.ParentProject;
                item.ProjectNumber = data.ProjectNumber;
                item.ParentProjectDescription = data.ParentProjectName;
                item.Description = data.Description;
                item.Status = data.Status;
                item.StatusDescription = data.Status;
                item.ProjectManager = data.ProjectManager ?? 0;
                item.MemberName = data.MemberName;
                item.StartDate = data.StartDate;
                item.EndDate = data.EndDate;
            }

            return item;
        }

        /// <summary>
        /// Returns the children of projectNumber twenty at a time, ordered by number. With isNext
        /// false the skip token is sent empty, so the query starts at the first page. With isNext
        /// true and no stored token, no request is made and an empty list comes back.
        /// </summary>
        public async Task<List<ProjectListItem>> GetChildProjects(string projectNumber, bool isNext)
        {
            if (isNext && string.IsNullOrEmpty(_skipToken))
            {
                return new List<ProjectListItem>();
            }

            var endpoint = new EndpointBuilder("/services/calvetro.entity.rest.svc/ProjectChildren")
            {
                Top = 20,
                SkipToken = isNext ? _skipToken : string.Empty,
                Filters = new List<IFilter>
                {
                    new StringFilter("ParentProject", HttpUtility.UrlEncode(projectNumber))
                },
                OrderBy = "ProjectNumber"
            }.Build();

            var response = await _dataSource.GetListAsync<ChildProjectListData>(endpoint, CancellationTokenSource.Token);
            // Stored right after the call so that the following isNext call continues from this
            // page.
            _skipToken = _dataSource.SkipToken;
            return ChildProjectItemFromData(response);
        }

        /// <summary>
        /// Keeps only the number, description, start date and end date of each child row, in the
        /// order received.
        /// </summary>
        private List<ProjectListItem> ChildProjectItemFromData(List<ChildProjectListData> data)
        {
            var collection = new List<ProjectListItem>();

            foreach (var d in data)
            {
                if (data != null)
                {
                    var item = new ProjectListItem
                    {
                        ProjectNumber = d.ProjectNumber,
                        ProjectDescription = d.Description,
                        StartDate = d.StartDate,
                        EndDate = d.EndDate,
                    };
                    collection.Add(item);
                }
            }

            return collection;
        }

        /// <summary>
        /// Finds projects whose Description contains the query text, twenty per page, and selects
        /// only the four fields the list shows.
        /// </summary>
        public async Task<List<ProjectListItem>> SearchProject(string query, bool isNext)
        {
            // Single quotes are doubled to fit inside the quoted OData literal, and the result is
            // then percent-encoded; O'Neil becomes O''Neil before escaping. A null query throws
            // here.
            query = Uri.EscapeDataString(query.Replace("'", "''"));
            var endpoint = new EndpointBuilder("/services/calvetro.entity.rest.svc/Project")
            {
                Top = 20,
                Select = new List<string>
                {
                    "ProjectNumber",
                    "Description",
                    "StartDate",
                    "EndDate"
                },
                Filters = new List<IFilter>
                {
                    new BoolFilter("substringof('" + query + "', Description)", true),
                },
                OrderBy = "ProjectNumber"
            };

            // The skip token is set only for a next page, so a first-page search starts from the
            // beginning; a next-page request without a stored token returns an empty list without
            // calling the server.
            if (isNext)
            {
                if (string.IsNullOrEmpty(_skipToken))
                {
                    return new List<ProjectListItem>();
                }
                endpoint.SkipToken = _skipToken;
            }

            var response = await _dataSource.GetListAsync<ProjectData>(endpoint.Build(), CancellationTokenSource.Token);
            _skipToken = _dataSource.SkipToken;
            return response.Select(ConvertToProjectListItemFromData).ToList();
        }

        /// <summary>
        /// Reads the members of a project with no Top limit, ordered by ResourceID, and maps each
        /// row to a MemberItem.
        /// </summary>
        public async Task<List<MemberItem>> GetMembers(string projectNumber)
        {
            var endpoint = new EndpointBuilder("/services/calvetro.entity.rest.svc/ProjectMember")
            {
                Filters = new List<IFilter>
                {
                    new StringFilter("ProjectNumber", HttpUtility.UrlEncode(projectNumber))
                },
                OrderBy = "ResourceID"
            }.Build();

            var response = await _dataSource.GetListAsync<MemberData>(endpoint, CancellationTokenSource.Token);
            return MemberItemFromData(response);
        }

        /// <summary>
        /// Copies each member row one to one, keeping the received order.
        /// </summary>
        private List<MemberItem> MemberItemFromData(List<MemberData> data)
        {
            var collection = new List<MemberItem>();

            foreach (var d in data)
            {
                MemberItem item = null;

                if (data != null)
                {
                    item = new MemberItem
                    {
                        ResourceID = d.ResourceID,
                        ResourceJobTitle = d.ResourceJobTitle,
                        ResourceFullName = d.ResourceFullName,
                        IsProjectManager = d.IsProjectManager,
                        IsVisibleMember = d.IsVisibleMember,
                    };

                    collection.Add(item);
                }
            }

            return collection;
        }

        /// <summary>
        /// Lists the projects a resource is a member of, twenty per page. The ResourceID filter
        /// comes first and any caller filters are appended after it; a null filters list adds
        /// nothing.
        /// </summary>
        public async Task<List<ProjectListItem>> GetPersonalProjectList(int resourceId,
                                                                        SortingOption sortingOption,
                                                                        bool isDescending,
                                                                        List<IFilter> filters,
                                                                        bool isNext)
        {
            if (isNext && string.IsNullOrEmpty(_skipToken))
            {
                return new List<ProjectListItem>();
            }

            var endpoint = new EndpointBuilder("/services/calvetro.entity.rest.svc/ProjectMember")
            {
                Top = 20,
                Filters = new List<IFilter>
                {
                    new IntegerFilter("ResourceID", resourceId),
                },
                SkipToken = isNext ? _skipToken : string.Empty
            };

            if (filters != null)
            {
                foreach (var filter in filters)
                {
                    endpoint.Filters.Add(filter);
                }
            }

            // Sets the sort column and direction; for StartDate with isDescending true the order
            // is "FromDate desc". NameAscending ignores isDescending and sorts ProjectDescription
            // ascending.
            var order = isDescending ? "desc" : "asc";
            switch (sortingOption)
            {
                case SortingOption.StartDate:
                    endpoint.OrderBy = $"FromDate {order}";
                    break;
                case SortingOption.EndDate:
                    endpoint.OrderBy = $"UntilDate {order}";
                    break;
                case SortingOption.Number:
                    endpoint.OrderBy = $"ProjectNumber {order}";
                    break;
                case SortingOption.NameAscending:
                    endpoint.OrderBy = "ProjectDescription asc";
                    break;
                // Any other SortingOption throws, so a new enum value needs its own case here.
                default:
                    throw new ArgumentOutOfRangeException(nameof(sortingOption), sortingOption, null);
            }

            var response = await _dataSource.GetListAsync<ProjectListData>(endpoint.Build(), CancellationTokenSource.Token);
            _skipToken = _dataSource.SkipToken;
            return PersonalProjectItemFromData(response);
        }

        /// <summary>
        /// Returns an empty list for null data. Otherwise it maps each row, taking FromDate and
        /// UntilDate as the start and end dates and keeping Status.
        /// </summary>
        private List<ProjectListItem> PersonalProjectItemFromData(List<ProjectListData> data)
        {
            var collection = new List<ProjectListItem>();

            if (data != null)
            {
                foreach (var d in data)
                {
                    if (data != null)
                    {

                        var item = new ProjectListItem
                        {
                            ProjectNumber = d.ProjectNumber,
                            ProjectDescription = d.ProjectDescription,
                            StartDate = d.FromDate,
                            EndDate = d.UntilDate,
                            Status = d.Status,
                        };
                        collection.Add(item);
                    }
                }
            }

            return collection;
        }


        /// <summary>
        /// Projection that SearchProject applies to each returned row; it copies only the four
        /// selected fields.
        /// </summary>
        private ProjectListItem ConvertToProjectListItemFromData(ProjectData data)
        {
            ProjectListItem item = new ProjectListItem();
            item.ProjectNumber = data.ProjectNumber;
            item.ProjectDescription = data.Description;
            item.StartDate = data.StartDate;
            item.EndDate = data.EndDate;
            return item;
        }


    }
}
