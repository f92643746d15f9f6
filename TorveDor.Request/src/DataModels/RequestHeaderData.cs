/*
 * Header of a request: RequestID, RequestNumber and RequestType; status code and text; modifier id
 * and name; attachment and signature counts; flags for frozen comments and for calendar, line,
 * timestamp and sales-budget use. Modified is a string, not a DateTime.
 */
using System;

namespace TorveDor.Request.DataModels
{
    public class RequestHeaderData
    {
        public bool RequestCommentsFreezed { get; set; }
        public Guid RequestID { get; set; }
        public bool UseInCalendar { get; set; }
        public bool UseLine { get; set; }
        public int Modifier { get; set; }
        public int RequestNumber { get; set; }
        public int RequestType { get; set; }
        public string ModifierName { get; set; }
        public int RequestAttachmentCount { get; set; }
        public int RequestSignatureCount { get; set; }
        public bool UseTimestamp { get; set; }
        public string Status { get; set; }
        public int StatusID { get; set; }
        public string RequestTypeDescription { get; set; }
        public bool WorkflowCommentsFreezed { get; set; }
        public bool UseInSalesBudget { get; set; }
        public string Modified { get; set; }
    }
}
