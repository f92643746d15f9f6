using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.DataSources.Interfaces;
using CyveTix.Repositories;
using TorveDor.Report.Models;

namespace TorveDor.Report.Repositories
{
    /// <summary>
    /// The report repository
    /// Repository classes are meant for querying data from an API
    /// (for example by calling the methods exposed by the DataSource classes). 
    /// </summary>
    public class ReportRepository : BaseRepository, IReportRepository, IBaseRepository
    {
        private readonly ISynergyDataSource _dataSource;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportRepository"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public ReportRepository(ISynergyDataSource dataSource)
        {
            _dataSource = dataSource;
        }

        public async Task<List<ReportItem>> GetAccountReports()
        {
            // The two loaders differ only in the Settings key sent to GetSettings_Process.
            var data = await _dataSource.ActionPostListAsync<CyveTix.Synergy.DataModels.SettingData>("/services/calvetro.action.rest.svc/GetSettings_Process",
                "{'InputMessage':{'Module' : 'System','Settings' : 'MobileReportAccountCard'}}", CancellationTokenSource.Token);

            return ConvertToReportListFromData(data);
        }

        public async Task<List<ReportItem>> GetMenuReports()
        {
            var data = await _dataSource.ActionPostListAsync<CyveTix.Synergy.DataModels.SettingData>("/services/calvetro.action.rest.svc/GetSettings_Process",
                "{'InputMessage':{'Module' : 'System','Settings' : 'MobileReportCRMAppMainMenu'}}", CancellationTokenSource.Token);

            return ConvertToReportListFromData(data);
        }

        private List<ReportItem> ConvertToReportListFromData(List<CyveTix.Synergy.DataModels.SettingData> settings)
        {
            List<ReportItem> list = new List<ReportItem>();
            // Only the first settings row is read; any further rows are ignored.
            var firstRow = settings?.FirstOrDefault();
            // A null response, a missing first row or empty SettingValue1 gives an empty list,
            // never null.
            if (firstRow?.SettingValue1 != null && firstRow.SettingValue1.results.Count > 0)
            {
                // Names and URLs are paired by index, so SettingValue2 must have at least as many
                // entries as SettingValue1 or the indexer throws.
                for (int i = 0; i < firstRow.SettingValue1.results.Count; i++)
                {
                    list.Add(new ReportItem()
                    {
                        Name = firstRow.SettingValue1.results[i],
                        Url = firstRow.SettingValue2.results[i]
                    });
                }
            }

            return list;
        }

        /// <summary>
        /// Cancels calls to the API or webservice. 
        /// </summary>
        void IBaseRepository.Cancel()
        {
            Cancel();
        }
        
    }
}
