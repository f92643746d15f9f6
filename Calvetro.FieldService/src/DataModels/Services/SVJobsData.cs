/*
 * Wraps the list of SVJobData results for several jobs.
 */
using CyveTix.DataSources.DataModels;

namespace Calvetro.FieldService.DataModels.Services
{
    public class SVJobsData
    {
        public ResultsList<SVJobData> Jobs { set; get; }
    }
}
