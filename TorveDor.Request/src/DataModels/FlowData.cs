/*
 * A Current marker string plus the list of StageData stages.
 */
using CyveTix.DataSources.DataModels;

namespace TorveDor.Request.DataModels
{
    public class FlowData
    {
        public string Current { get; set; }
        public ResultsList<StageData> Stages { get; set; }
    }
}
