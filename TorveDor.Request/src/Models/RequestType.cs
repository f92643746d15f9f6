/*
 * Describes request types with a description, id, per-type count and multiple-entry flag, a
 * blocked variant carrying its text, and a category grouping types.
 */
using System.Collections.Generic;

namespace TorveDor.Request.Models
{
    public class RequestType
    {
        public string RequestTypeDescription { get; set; }
        public int ID { get; set; }
        public int CountPerType { get; set; }
        public bool SupportMultipleEntry { get; set; }
    }

    public class BlockedRequestType : RequestType
    {
        public bool Blocked { get; set; }
        public string BlockedText { get; set; }
    }

    public class RequestTypeCategory
    {
        public List<RequestType> RequestTypes { get; set; }
        public string CategoryDescription { get; set; }

        /// <summary>
        /// Starts with an empty list so types can be added at once.
        /// </summary>
        public RequestTypeCategory()
        {
            RequestTypes = new List<RequestType>();
        }
    }
}
