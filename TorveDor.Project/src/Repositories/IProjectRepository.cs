using System.Collections.Generic;
using System.Threading.Tasks;
using CyveTix.Repositories;
using CyveTix.Helpers;
using TorveDor.Project.Models;

namespace TorveDor.Project.Repositories
{
    /// <summary>
    /// The project repository interface
    /// </summary>
    public interface IProjectRepository : IBaseRepository
    {
        /// <summary>
        /// Gets the members
        /// </summary>
        /// <param name="projectNumber">The project number</param>
        /// <returns>A list of member items</returns>
        Task<List<MemberItem>> GetMembers(string projectNumber);

        /// <summary>
        /// Gets the child projects
        /// </summary>
        /// <param name="projectNumber">The project number</param>
        /// <param name="isNext">Get the next</param>
        /// <returns>A list of projects</returns>
        Task<List<ProjectListItem>> GetChildProjects(string projectNumber, bool isNext);

        /// <summary>
        /// Gets a project
        /// </summary>
        /// <param name="projectNumber">The project number</param>
        /// <returns>A project</returns>
        Task<ProjectItem> GetProject(string projectNumber);

        /// <summary>
        /// Gets the personal project list
        /// </summary>
        /// <param name="resourceId">The employee/resource ID</param>
        /// <param name="sortingOption">The sorting option</param>
        /// <param name="isDescending">If the sorting is descending</param>
        /// <param name="filters">The filters</param>
        /// <param name="isNext">Get the next</param>
        /// <returns>A list of project requests</returns>
        Task<List<ProjectListItem>> GetPersonalProjectList(int resourceId, SortingOption sortingOption, bool isDescending, List<IFilter> filters, bool isNext);

        /// <summary>
        /// Searches the project
        /// </summary>
        /// <param name="query">The query</param>
        /// <param name="isNext">Get the next</param>
        /// <returns>A list of project requests</returns>
        Task<List<ProjectListItem>> SearchProject(string query, bool isNext);

        /// <summary>
        /// Registers the project access
        /// </summary>
        /// <param name="identifier">The identifier</param>
        void RegisterProjectOpened(string identifier);
    }
}
