using System;
using System.Collections.Generic;
using CyveTix.Synergy.DataModels;

namespace TorveDor.Request.DataModels
{
    /// <summary>
    /// Lookup (browser) request for one property, fetched in fixed batches of 20.
    /// </summary>
    class BrowserPost252
    {
        public BrowserPost252(IEntityProperty property, int requestType, int sessionId, string search)
        {
            BatchSize = 20;
            SessionID = sessionId;
            PropertyName = property.Name;
            RequestType = requestType;
            // One value per dependency parent, in the parent list's order. The list is empty when
            // the property is null or has no parents.
            LeadingFieldsValues = GetLeadingFieldsValues(property);
            // Holds at most one entry, the search text, and only if it is not blank; the property
            // argument is not used.
            SearchColumns = GetSearchColumns(search, property);
        }

        public int BatchSize { get; }
        public List<string> LeadingFieldsValues { get; set; }
        public List<string> SearchColumns { get; set; }
        public string PropertyName { get; set; }
        public int RequestType { get; set; }
        public int SessionID { get; set; }

        private List<string> GetLeadingFieldsValues(IEntityProperty property)
        {
            List<string> leadingFieldsValues = new List<string>();
            if (property != null)
                if (property.DependencyParents.Count > 0)
                {
                    foreach (IEntityProperty dependencyProperty in property.DependencyParents)
                    {
                        leadingFieldsValues.Add(dependencyProperty.ToDataString());
                    }
                }
            return leadingFieldsValues;

        }

        private List<string> GetSearchColumns(string search,IEntityProperty prop)
        {
            List<string> resultList = new List<string>();
            if (!String.IsNullOrWhiteSpace(search))
                resultList.Add(search);

            return resultList;
        }
    }

    /// <summary>
    /// Adds the request being edited to the lookup; an empty Guid is sent as null rather than as
    /// all zeros.
    /// </summary>
    internal class RequestBrowserPost : BrowserPost252
    {
        public RequestBrowserPost(IEntityProperty prop, int type, Guid requestId, int sessionId,string search) : 
            base(prop, type, sessionId, search)
        {
            RequestID = requestId == Guid.Empty ? (Guid?) null : requestId;
        }

        public Guid? RequestID { get; }
    }
}
