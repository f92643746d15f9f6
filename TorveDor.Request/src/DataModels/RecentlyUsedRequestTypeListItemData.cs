/*
 * Recently used request type entry. It mirrors RequestTypeListItemData but adds Translate and
 * lacks the main type description and the security level.
 */
namespace TorveDor.Request.DataModels
{
    public class RecentlyUsedRequestTypeListItemData
    {
        public bool SupportsMultipleEntry { get; set; }

        public int RequestMainType { get; set; }

        public bool CalendarMode { get; set; }

        public string RequestTypeDescription { get; set; }

        public int RequestType { get; set; }

        public bool Translate { get; set; }
    }
}
