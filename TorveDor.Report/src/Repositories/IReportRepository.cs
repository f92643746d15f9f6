/*
 * Declares an asynchronous repository contract that returns two separate lists of report items,
 * one for account reports and one for menu reports.
 */
namespace TorveDor.Report.Repositories
{
    using CyveTix.Repositories;
    using TorveDor.Report.Models;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface IReportRepository : IBaseRepository
    {
        Task<List<ReportItem>> GetAccountReports();
        Task<List<ReportItem>> GetMenuReports();
    }
}
