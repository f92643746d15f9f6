/*
 * Employee lookups as asynchronous lists, either recent employees or a text search, each paired
 * with a Next call that takes the same arguments.
 */
using CyveTix.Repositories;
using TorveDor.Request.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorveDor.Request.Repositories
{
    public interface IRequestEmployeeRepository : IBaseRepository
    {
        Task<List<EmployeeListItem>> GetRecentEmployees();
        Task<List<EmployeeListItem>> GetNextRecentEmployees();
        Task<List<EmployeeListItem>> SearchEmployees(string query);
        Task<List<EmployeeListItem>> SearchNextEmployees(string query);
    }
}
