/*
 * Takes the drawer's input and builds the rows from it: a sorting row first when sorting columns
 * exist, then one FilterItem per filter in the given order. Each row's buttons come back through
 * OnButtonRequested, which sends browser rows to the browser and all other rows to the key pad.
 * The key pad's answer arrives in one of the submitted handlers, which applies it to the row named
 * by _keyPadIdentifier.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;

namespace CyveTix.App.Controls.ViewModels
{
    /// <summary>
    /// Opening the drawer: a row per filter, the sorting row and direction, and the answers of the
    /// key pads and browsers the rows ask for.
    /// </summary>
    public partial class ListFilterViewModel
    {
        public ListFilterParameter Parameter
        {
            set
            {
                // A parameter without filter data leaves the drawer as it was.
                if (value?.FilterData == null)
                {
                    return;
                }

                _filterData = value.FilterData;
                _applyFilter = value.ApplyFilter;
                _summaryDataFunction = value.SummaryDataFunction;
                _applySummary = value.ApplySummary;
                // The summary is offered only when the data asks for it and a function to produce
                // it was passed.
                HasSummary = _filterData.HasSummary && _summaryDataFunction != null;
                IsSortingDirectionVisible = _filterData.HasSorting && _filterData.HasAscendingDescending;

                var filters = new ObservableCollection<FilterItem>();
                var columns = _filterData.Sorting.SortingColumns;
                if (_filterData.HasSorting && columns != null && columns.Any())
                {
                    // Keys and Values enumerate in matching order, so the position of the selected
                    // column among the keys picks the matching caption among the values. A
                    // selected column that is not in the list gives -1, which leaves the picker
                    // without a selection.
                    filters.Add(new FilterItem("sort", Translator.Translate("40248", "Order By"), SvgIconLoader.GetStream(CoreIcons.Sort),
                        columns.Values.ToList(), columns.Keys.ToList().IndexOf(_filterData.Sorting.SelectedColumn)));
                }

                foreach (var filter in _filterData.Filters)
                {
                    // Each filter gets the drawer's browser callback before its row is built, so
                    // browser results come back to this view model.
                    filter.BrowserCallBack = OnBrowserCallBack;
                    filters.Add(new FilterItem(filter, OnButtonRequested));
                }
                Filters = filters;

                // Applies the stored direction through the direction handlers, so exactly one of
                // them runs each time the parameter is set.
                if (_filterData.Sorting.IsDescending)
                {
                    HandleDescendingCommand();
                }
                else
                {
                    HandleAscendingCommand();
                }
            }
        }

        private void OnButtonRequested(string filterIdentifier, string parameter)
        {
            // An identifier with no row in Filters yields null here, which compares as false, so
            // such a request goes to the key pad.
            if (GetFilterItemForIdentifier(filterIdentifier)?.IsBrowserVisible == true)
            {
                OnBrowserRequested(filterIdentifier, parameter);
            }
            else
            {
                OnKeyPadRequested(filterIdentifier, parameter);
            }
        }

        private void OnNumberPickerSubmitted(double value)
        {
            // The identifier is cleared whether or not a row matched.
            var filterItem = GetFilterItemForIdentifier(_keyPadIdentifier);
            if (filterItem != null)
            {
                filterItem.SelectedNumberValue = value;
            }
            _keyPadIdentifier = null;
        }

        private void OnRangePickerSubmitted(double min, double max)
        {
            // Both ends come from one submission, and no order between min and max is enforced
            // here.
            var filterItem = GetFilterItemForIdentifier(_keyPadIdentifier);
            if (filterItem != null)
            {
                filterItem.SelectedRangeMinValue = min;
                filterItem.SelectedRangeMaxValue = max;
            }
            _keyPadIdentifier = null;
        }
    }
}
