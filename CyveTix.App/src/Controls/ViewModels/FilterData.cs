using System;
using System.Collections.Generic;
using System.IO;
using CyveTix.Helpers;

namespace CyveTix.App.Controls.ViewModels
{
    /// <summary>
    /// The filters and the sorting of a list, as the filter drawer shows and changes them.
    /// </summary>
    public class FilterData
    {
        public SortingData Sorting { get; } = new SortingData();

        public List<Filter> Filters { get; } = new List<Filter>();

        public bool HasSorting { get; set; } = true;

        public bool HasAscendingDescending { get; set; } = true;

        public bool HasSummary { get; set; }
    }

    /// <summary>
    /// The columns a list can be sorted on (key and caption), the chosen one and the direction.
    /// </summary>
    public class SortingData
    {
        public Dictionary<int, string> SortingColumns { get; set; } = new Dictionary<int, string>();

        public int SelectedColumn { get; set; }

        public bool IsDescending { get; set; }

        public int DefaultValue { get; set; }

        public bool IsDescendingDefault { get; set; }
    }

    /// <summary>
    /// One filter of a list. With Options it is a choice; otherwise its DataType decides the
    /// editor: text, a number (or a range), a switch, or a browser when BrowserRequested is set.
    /// </summary>
    public class Filter
    {
        public string Identifier { get; set; }

        public string Caption { get; set; }

        public Stream Icon { get; set; }

        public FilterDataType DataType { get; set; }

        public Dictionary<int, string> Options { get; set; }

        public int SelectedOption { get; set; }

        public int DefaultOption { get; set; }

        public bool IsRange { get; set; }

        public bool AllowDecimals { get; set; }

        public bool AllowNegatives { get; set; }

        public string SelectedTextValue { get; set; }

        public double SelectedNumberValue { get; set; }

        public double SelectedRangeMinValue { get; set; }

        public double SelectedRangeMaxValue { get; set; }

        public string SelectedBrowserValue { get; set; }

        public string SelectedBrowserDisplayValue { get; set; }

        public bool SelectedBoolValue { get; set; }

        public bool DefaultBoolValue { get; set; }

        /// <summary>
        /// Opens the browser for this filter; the browser answers through the callback the filter
        /// drawer hands on.
        /// </summary>
        public Action<Filter> BrowserRequested { get; set; }

        public Action<Filter, string, string> BrowserCallBack { get; set; }
    }

    /// <summary>
    /// A list's filter choices as they are stored between runs: the chosen option per filter and
    /// the sorting.
    /// </summary>
    public class FilterSettings
    {
        public Dictionary<string, int> SelectedFilters { get; set; } = new Dictionary<string, int>();

        public int SelectedSorting { get; set; }

        public bool SortingDescending { get; set; }
    }
}
