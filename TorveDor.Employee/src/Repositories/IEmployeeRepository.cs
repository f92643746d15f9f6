/*
 * Declares the asynchronous employee operations: recent and search lists, each with a matching
 * Next method, one employee by id, a team by person id, and a profile picture upload from a stream
 * with a progress listener.
 */
using CyveTix.DataSources;
using CyveTix.Repositories;
using TorveDor.Employee.Models;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace TorveDor.Employee.Repositories
{
        public interface IEmployeeRepository : IBaseRepository
        {
                Task<List<EmployeeListItem>> GetRecentEmployees();
                Task<List<EmployeeListItem>> GetNextRecentEmployees();
                Task<EmployeeItem> GetEmployee(int resId);
                Task<List<EmployeeListItem>> GetTeam(int personId);
                /// <summary>
                /// This is the only member that returns no task, so callers cannot await it.
                /// </summary>
                void RegisterEmployeeOpened(int id);
                Task<List<EmployeeListItem>> SearchEmployees(string query);
                Task<List<EmployeeListItem>> SearchNextEmployees(string query);
                Task<bool> UploadProfilePicture(string fileName, Stream file, int resid, IUploadProgress progressListener);
        }
}
