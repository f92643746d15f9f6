/*
 * Builds the body for running a named action on a request: Name carries the action and
 * InputMessage carries a flat list of typed name/value entries. Each public constructor first
 * converts the given properties through the private one. It then either appends the request ID,
 * with an optional action ID, after those entries, or puts a request Type entry in front of them.
 */
using System;
using System.Collections.Generic;
using TorveDor.Request.Models;

namespace TorveDor.Request.DataModels
{
    internal class RequestPost
    {
        /// <summary>
        /// A null property sequence leaves InputMessage empty.
        /// </summary>
        private RequestPost(string action, IEnumerable<IRequestProperty> properties)
        {
            Name = action;
            InputMessage = new List<RequestDataProperty>();

            if (properties != null)
            {
                foreach (IRequestProperty property in properties)
                {
                    InputMessage.Add(new RequestDataProperty(property));
                }
            }
        }

        /// <summary>
        /// Passes an empty action ID, which the next constructor skips, so only the ID entry is
        /// appended.
        /// </summary>
        public RequestPost(string action, Guid requestId, IEnumerable<IRequestProperty> properties) :
            this(action, string.Empty, requestId, properties)
        {
        }

        public RequestPost(string action, string actionId, Guid requestId, IEnumerable<IRequestProperty> properties) : this(action, properties)
        {
            // This constructor always adds the ID entry, with an empty value for Guid.Empty. For
            // example, action "Approve" with actionId "12" also appends ApproveID = "12".
            InputMessage.Add(new RequestDataProperty(requestId == Guid.Empty ? "" : requestId.ToString()));
            if (!string.IsNullOrWhiteSpace(actionId))
            {
                InputMessage.Add(new RequestDataProperty(action, actionId));
            }
        }

        public RequestPost(string action, int requestType, IEnumerable<IRequestProperty> properties) : this(action, properties)
        {
            // Inserted at index 0, so Type comes before all property entries.
            InputMessage.Insert(0, new RequestDataProperty(requestType));
        }

        public string Name { get; set; }

        public List<RequestDataProperty> InputMessage { get; set; }
    }

    internal class RequestDataProperty
    {
        public RequestDataProperty(string requestId)
        {
            DataType = "Guid";
            Name = "ID";
            Value = requestId;
        }

        public RequestDataProperty(string action,string actionId)
        {
            DataType = "String";
            Name = action+"ID";
            Value = actionId;
        }

        public RequestDataProperty(int requestType)
        {
            DataType = "Int32";
            Name = "Type";
            Value = requestType.ToString();
        }

        public RequestDataProperty(IRequestProperty property)
        {
            DataType = property.DataTypeString;
            Name = property.Name;
            Value = property.ToDataString();
        }

        public string DataType { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
