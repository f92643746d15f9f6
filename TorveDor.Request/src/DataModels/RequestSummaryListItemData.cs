/*
 * Summary row giving CountPerType for one request type and its category description.
 */
namespace TorveDor.Request.DataModels
{
    public class RequestSummaryListItemData
    {
        public string CategoryDescription { get; set; }

        public string RequestTypeDescription { get; set; }

        public int RequestType { get; set; }

        public int CountPerType { get; set; }
    }
}
