using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveTix.App.Models;

namespace CyveTix.App.Controls.ViewModels
{
    /// <summary>
    /// What the filter drawer opens with: the list's filters and sorting, what to do when they are
    /// applied and, for lists with a summary, how to get it and what a tap on it does.
    /// </summary>
    public class ListFilterParameter
    {
        public ListFilterParameter(FilterData filterData, Action<FilterData> applyFilter,
            Func<Task<List<SummaryModel>>> summaryDataFunction = null, Action<object> applySummary = null)
        {
            FilterData = filterData;
            ApplyFilter = applyFilter;
            SummaryDataFunction = summaryDataFunction;
            ApplySummary = applySummary;
        }

        public FilterData FilterData { get; }

        public Action<FilterData> ApplyFilter { get; }

        public Func<Task<List<SummaryModel>>> SummaryDataFunction { get; }

        public Action<object> ApplySummary { get; }
    }
}
