using System.Collections.Generic;

namespace CyveTix.App.Models
{
    /// <summary>
    /// A column of a server browser: its name, data type and how it may be searched.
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

    /// <summary>
    /// A page of a server browser: its columns and rows, and the session that gives the next page.
    /// </summary>
    public class GenericBrowserResult
    {
        public int SessionId { get; set; }

        public List<BrowserColumn> ColumnInfo { get; set; } = new List<BrowserColumn>();

        public List<BrowserRow> Records { get; set; } = new List<BrowserRow>();
    }
}
