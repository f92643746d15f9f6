/*
 * Describes one request property: name, caption, entity, data type and value, plus flags for
 * read-only, mandatory, mandatory-on-rejection, browsing and missing rights. Value is an untyped
 * object, and DisplayValue and DisplayDescription hold its text forms.
 */
using System;

namespace TorveDor.Request.DataModels
{
    public class RequestPropertyData
    {
        public string DisplayDescription { get; set; }
        public bool IsBrowseable { get; set; }
        public string ResultCol { get; set; }
        public string Caption { get; set; }
        public string Name { get; set; }
        public bool IsReadOnly { get; set; }
        public string LeadingFields { get; set; }
        public string DataType { get; set; }
        public string SelectionValues { get; set; }
        public object Value { get; set; }
        public bool IsMandatory { get; set; }
        public bool IsMandatoryForRejection { get; set; }
        public string Entity { get; set; }
        public bool IsNoRights { get; set; }
        public string DisplayValue { get; set; }
        public int Action { get; set; }
        public int WorkflowCount { get; set; }
    }

}
