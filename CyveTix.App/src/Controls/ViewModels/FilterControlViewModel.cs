/*
 * Builds the header row of a filterable list. FilterHeaderCell holds one button's icon, caption,
 * current choice and tap command, and FilterControlViewModel rebuilds that row from FilterData.
 * Init must run before a tap can open anything, since it stores the filter data and the callback
 * the drawer uses to apply changes. UpdateHeader can be called again later to refresh the row.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls.Views;
using CyveTix.App.Helpers;
using Xamarin.Forms;

namespace CyveTix.App.Controls.ViewModels
{
    /// <summary>
    /// A button in the filter bar: a filter (or the sorting) with its current choice.
    /// </summary>
    public class FilterHeaderCell
    {
        public FilterHeaderCell(Stream icon, string caption, string selected, ICommand tapCommand)
        {
            Icon = icon;
            Caption = caption;
            Selected = selected;
            TapCommand = tapCommand;
        }

        public Stream Icon { get; }

        public string Caption { get; }

        /// <summary>
        /// Lets the view hide the caption label for filters that have none.
        /// </summary>
        public bool IsCaptionVisible => !string.IsNullOrEmpty(Caption);

        public string Selected { get; }

        public Stream CheckIcon => SvgIconLoader.GetStream(CoreIcons.OK);

        public bool IsCheckIconVisible { get; set; }

        public ICommand TapCommand { get; }
    }

    /// <summary>
    /// The filter bar above a list: a button per filter showing its choice; a tap opens the filter
    /// drawer, and applying it hands the changed filters to the list.
    /// </summary>
    public class FilterControlViewModel : BaseUserControl<FilterControlView>
    {
        private readonly INavigationService _navigationService;
        private FilterData _filterData;
        private Action<FilterData> _applyFilter;

        public FilterControlViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            TapCommand = new Command(OpenFilter);
        }

        public bool IsVisible { get; set; }

        public double ControlHeight { get; set; } = 56;

        public ObservableCollection<FilterHeaderCell> VisibleFilters { get; private set; } = new ObservableCollection<FilterHeaderCell>();

        public ICommand TapCommand { get; }

        public void Init(FilterData filterData, Action<FilterData> applyFilter)
        {
            _applyFilter = applyFilter;
            UpdateHeader(filterData);
        }

        /// <summary>
        /// Shows the current choices: the sorting column first, then each filter's option or value.
        /// </summary>
        public void UpdateHeader(FilterData filterData)
        {
            _filterData = filterData;
            // A new collection is built and swapped in whole, rather than editing the one already
            // shown.
            var cells = new ObservableCollection<FilterHeaderCell>();
            var columns = filterData.Sorting.SortingColumns;
            // The sort button appears only when sorting is on and the selected column is one of
            // the known columns; its text is that column's name.
            if (filterData.HasSorting && columns != null && columns.TryGetValue(filterData.Sorting.SelectedColumn, out var column))
            {
                cells.Add(new FilterHeaderCell(SvgIconLoader.GetStream(CoreIcons.Sort), Translator.Translate("40248", "Order By"), column, TapCommand));
            }

            foreach (var filter in filterData.Filters)
            {
                string selected;
                if (filter.Options != null)
                {
                    // SelectedOption is tried first as a key, then as a position. With options
                    // {10: Open, 20: Closed} and SelectedOption 1, there is no key 1, so the
                    // second value, Closed, shows; an out-of-range position gives null.
                    selected = filter.Options.TryGetValue(filter.SelectedOption, out var option)
                        ? option
                        : filter.Options.Values.ElementAtOrDefault(filter.SelectedOption);
                }
                else
                {
                    // Filters without options show the browser's display value, falling back to
                    // the typed text.
                    selected = filter.SelectedBrowserDisplayValue ?? filter.SelectedTextValue;
                }
                // Every button shares TapCommand, so tapping any of them opens the same drawer
                // with all filters.
                cells.Add(new FilterHeaderCell(filter.Icon, filter.Caption, selected, TapCommand) { IsCheckIconVisible = filter.SelectedBoolValue });
            }
            VisibleFilters = cells;
        }

        private void OpenFilter()
        {
            // Before Init or UpdateHeader has run there is no data, so the tap does nothing.
            if (_filterData == null)
            {
                return;
            }

            ExecuteIfNotBusy(() => _navigationService.ShowDrawer<IListFilterViewModel>(new ListFilterParameter(_filterData, _applyFilter)));
        }
    }
}
