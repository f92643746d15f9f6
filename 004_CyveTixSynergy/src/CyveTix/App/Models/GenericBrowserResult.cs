using System.Collections.Generic;

namespace CyveTix.App.Models
{
    /// <summary>
    /// One page of a lookup browser as the entity browser shows it: the server session that the
    /// next page continues, the server's columns and the rows read from them.
    /// </summary>
    public class GenericBrowserResult
    {
        public int SessionId { get; set; }

        public List<BrowserColumn> ColumnInfo { get; } = new List<BrowserColumn>();

        public List<BrowserRow> Records { get; } = new List<BrowserRow>();
    }

    /// <summary>
    /// A column of a lookup browser, as the server describes it.
    /// </summary>
    public class BrowserColumn
    {
        public string BaseName { get; set; }

        public string Name { get; set; }

        public string DataType { get; set; }

        public string SelectionValues { get; set; }

        public bool IsQuickSearch { get; set; }

        public bool IsSearchable { get; set; }

        public bool IsVisible { get; set; }
    }
}
