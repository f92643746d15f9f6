/*
 * Request type catalogue entry with its main type, flags for multiple entry and calendar mode, and
 * a CreateSecurityLevel value.
 */
namespace TorveDor.Request.DataModels
{
    public class RequestTypeListItemData
    {
        public string RequestMainTypeDescription { get; set; }

        public bool SupportsMultipleEntry { get; set; }

        public int RequestMainType { get; set; }

        public bool CalendarMode { get; set; }

        public string RequestTypeDescription { get; set; }

        public int RequestType { get; set; }

        public int CreateSecurityLevel { get; set; }
    }
}
