/*
 * Full request payload that bundles the header, the property list, the available actions, the
 * workflow flow and a project number.
 */
using CyveTix.DataSources.DataModels;

namespace TorveDor.Request.DataModels
{
    public class RequestData
    {
        public RequestHeaderData RequestHeader { get; set; }

        public ResultsList<RequestPropertyData> Request { get; set; }

        public ResultsList<ActionData> Actions { get; set; }

        public FlowData Flow { get; set; }
        
        public string ProjectNumber { get; set; }
    }
}
