/*
 * Backs a filter popup with two tabs: a list of filter controls (FilterItem) and a grouped summary
 * of SummaryModel rows. The tab commands swap visibility and highlight colours. Apply matches each
 * Filter in _filterData to its control by identifier, copies the control's value into it, and
 * turns the sort picker index into a column key. It then passes _filterData to _applyFilter and
 * closes the popup. Number and range values are edited in drawer pickers opened through the
 * navigation service. Browser values arrive through OnBrowserCallBack, and _waitingForBrowser
 * blocks a second request until the callback or a timeout clears it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using DryIoc;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Controls.CellModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers.Collections;
using Rg.Plugins.Popup;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CyveTix.App.Controls.ViewModels
{
    public partial class ListFilterViewModel : BasePopupViewModel, IListFilterViewModel
    {
        /// <summary>
        ///     Instantiates a filter view model.
        /// </summary>
        public ListFilterViewModel(INavigationService navigationService) 
        {
           
            // Opens on the list tab: the list label gets the accent colour and Apply is shown.
            // GetSummaryData only does work if _summaryDataFunction is already set; otherwise it
            // just sets IsLoading to false.
            SetTitle(Translator.Translate("1378", "Filter"));
            ListColor = (Color)Application.Current.Resources["AccentColor"];
            SummaryColor = (Color)Application.Current.Resources["NeutralMedium"];
            IsListVisible = true;
            IsApplyVisible = true;
            GetSummaryData();

            // The range picker is created here, so the IoC lookup in OnKeyPadRequested only runs
            // for it if this field is later cleared. The number picker, by contrast, is resolved
            // lazily on first use.
            _rangePicker = new NumericRangeInputViewModel();
            _rangePicker.Submitted = OnRangePickerSubmitted;

            _navigationService = navigationService;
        }

      #region Properties

        public bool IsListVisible
        {
            get { return _isListVisible; }
            set
            {
                if (_isListVisible == value)
                    return;

                _isListVisible = value;
                // IsSummaryVisible is derived from this property, so it is raised too; a binding
                // on the summary tab would not refresh otherwise.
                RaisePropertyChanged(() => IsSummaryVisible);
                RaisePropertyChanged(() => IsListVisible);
            }
        }

        public bool IsSummaryVisible => !IsListVisible;

        public string ListLabel => Translator.Translate("24737", "List");

        public string SummaryLabel => Translator.Translate("25", "Summary");

        public Color ListColor
        {
            get => _listColor;
            set
            {
                if (_listColor == value)
                    return;

                _listColor = value;
                RaisePropertyChanged();
            }
        }

        public Color SummaryColor
        {
            get => _summaryColor;
            set
            {
                if (_summaryColor == value)
                    return;

                _summaryColor = value;
                RaisePropertyChanged();
            }
        }

        public bool IsLoadingSummary
        {
            get { return _isLoadingSummary; }
            set
            {
                if (_isLoadingSummary == value)
                    return;

                _isLoadingSummary = value;
                RaisePropertyChanged();
            }
        }

        public bool HasSummary
        {
            get { return _hasSummary; }
            set
            {
                if (_hasSummary == value)
                    return;

                _hasSummary = value;
                RaisePropertyChanged();
            }
        }

        public string ApplyLabel => Translator.Translate("35629", "Apply");
        public Stream ApplyIcon => SvgIconLoader.GetStream(CoreIcons.OK);

        public string ResetLabel => Translator.Translate("20908", "Reset");
        public Stream ResetIcon => SvgIconLoader.GetStream(CoreIcons.Refresh);
        
        public Stream AscendingIcon => SvgIconLoader.GetStream(CoreIcons.Ascending);
        public Stream DescendingIcon => SvgIconLoader.GetStream(CoreIcons.Descending);

        public string AscendingLabel => Translator.Translate("10500", "Ascending");
        public string DescendingLabel => Translator.Translate("10499", "Descending");

        public bool IsSortingDirectionVisible
        {
            get => _isSortingDirectionVisible;
            set
            {
                if (_isSortingDirectionVisible == value)
                    return;

                _isSortingDirectionVisible = value;
                RaisePropertyChanged();
            }
        }
        
        public Color AscendingColor
        {
            get => _ascendingColor;
            set
            {
                if (_ascendingColor == value)
                    return;

                _ascendingColor = value;
                RaisePropertyChanged();
            }
        }

        public Color DescendingColor
        {
            get => _descendingColor;
            set
            {
                if (_descendingColor == value)
                    return;

                _descendingColor = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// ResetCommand is raised along with Filters, so bindings pick up the command again
        /// whenever the control list is replaced.
        /// </summary>
        public ObservableCollection<FilterItem> Filters
        {
            get => _filters;
            set
            {
                if (Equals(_filters, value))
                    return;

                _filters = value;
                RaisePropertyChanged(() => ResetCommand);
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<GroupingCollection<SummaryCellModel>> SummaryList
        {
            get => _summaryList;
            set
            {
                if (Equals(_summaryList, value))
                    return;

                _summaryList = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Hidden while the summary tab is shown, because a summary tap applies its choice
        /// directly.
        /// </summary>
        public bool IsApplyVisible
        {
            get => _isAppaplyVisible;
            set
            {
                if (_isAppaplyVisible == value)
                    return;

                _isAppaplyVisible = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each read of a command property builds a new Command, so the commands keep no state
        /// between bindings.
        /// </summary>
        public ICommand ListCommand => new Command(HandleListCommand);

        private void HandleListCommand()
        {
            ListColor = (Color)Application.Current.Resources["AccentColor"];
            SummaryColor = (Color)Application.Current.Resources["NeutralMedium"];
            IsListVisible = true;
            IsApplyVisible = true;
        }

        public ICommand SummaryCommand => new Command(HandleSummaryCommand);

        /// <summary>
        /// The summary is reloaded every time its tab is opened, so it reflects the data at that
        /// moment rather than a cached copy.
        /// </summary>
        private void HandleSummaryCommand()
        {
            IsListVisible = false;
            IsApplyVisible = false;
            ListColor = (Color)Application.Current.Resources["NeutralMedium"];
            SummaryColor = (Color)Application.Current.Resources["AccentColor"];
            GetSummaryData();
        }

        public ICommand AscendingCommand => new Command(HandleAscendingCommand);

        private void HandleAscendingCommand()
        {
            // The direction is written straight into _filterData.Sorting rather than into a
            // FilterItem. It therefore takes effect even before Apply, and Apply does not read it
            // back from any control.
            _filterData.Sorting.IsDescending = false;
            AscendingColor = (Color)Application.Current.Resources["AccentColor"];
            DescendingColor = (Color)Application.Current.Resources["NeutralMedium"];
        }

        public ICommand DescendingCommand => new Command(HandleDescendingCommand);

        private void HandleDescendingCommand()
        {
            _filterData.Sorting.IsDescending = true;
            AscendingColor = (Color)Application.Current.Resources["NeutralMedium"];
            DescendingColor = (Color)Application.Current.Resources["AccentColor"];
        }

        public ICommand ResetCommand => new Command(HandleResetCommand);

        /// <summary>
        /// Restores every control to its default, then applies. For pickers the default is the
        /// position of DefaultOption among Options.Keys: with keys all, open, closed and default
        /// open, index 1 is selected. If the filter or its default key is missing, index 0 is used.
        /// </summary>
        private void HandleResetCommand()
        {
            foreach (var filterControl in Filters)
            {
                // Identifiers are compared with case-sensitive Equals here, while Apply matches
                // them ignoring case.
                var filter = _filterData.Filters.FirstOrDefault(x => x.Identifier.Equals(filterControl.Identifier));

                if (filterControl.IsPickerVisible)
                {
                    if (filter != null && filter.Options.ContainsKey(filter.DefaultOption))
                    {
                        var index = filter.Options.Keys.IndexOf(filter.DefaultOption);
                        filterControl.SelectedPickerIndex = index;
                    }
                    else
                    {
                        filterControl.SelectedPickerIndex = 0;
                    }
                }
                else if (filterControl.IsCheckboxVisible && filter != null)
                {
                    var defaultvalue = filter.DefaultBoolValue;
                    filterControl.SelectedBoolValue = defaultvalue;
                }
                else if (filterControl.ClearCommand != null && filterControl.ClearCommand.CanExecute(null))
                {
                    filterControl.ClearCommand.Execute(null);
                }
            }

            // The sort direction is restored by reusing the ascending and descending handlers, so
            // the button colours follow along with the stored flag.
            if (_filterData.HasSorting)
            {
                if (_filterData.Sorting.IsDescendingDefault)
                {
                    HandleDescendingCommand();
                }
                else
                {
                    HandleAscendingCommand();
                }

                var sortingControl = Filters.FirstOrDefault(x => x.Identifier.Equals("sort", StringComparison.OrdinalIgnoreCase));
                if (sortingControl != null )
                {
                    // The sort picker gets its default through the same key-to-index lookup as
                    // filter pickers, falling back to the first column.
                    if ( _filterData.Sorting.SortingColumns.ContainsKey(_filterData.Sorting.DefaultValue))
                    {
                        var index = _filterData.Sorting.SortingColumns.Keys.IndexOf(_filterData.Sorting.DefaultValue);
                        sortingControl.SelectedPickerIndex = index;
                    }
                    else
                    {
                        sortingControl.SelectedPickerIndex = 0;
                    }
                }
            }

            // Reset ends by applying, which pushes the defaults to the caller and closes the
            // popup.
            OnApplyCommand();
        }

        public ICommand ApplyCommand => new Command(OnApplyCommand);

        private void OnApplyCommand()
        {
            // The whole apply body runs through ExecuteIfNotBusy. Clearing _waitingForBrowser lets
            // a browser be requested again the next time the popup is used.
            ExecuteIfNotBusy(async () =>
            {                
                _waitingForBrowser = false;
                
                // Values are copied only when both the callback and the filter list exist. Each
                // Filter is looked up by its identifier, and Filters whose identifier is null are
                // skipped.
                if (_applyFilter != null && _filterData.Filters != null)
                {
                    foreach (var filter in _filterData.Filters)
                    {
                        if (filter.Identifier != null)
                        {
                            var filterControl = Filters.FirstOrDefault(x => x.Identifier.Equals(filter.Identifier, StringComparison.OrdinalIgnoreCase));
                            if (filterControl != null)
                            {
                                // The first visible input kind wins, checked in this order. A
                                // picker stores its index, not its option key, in SelectedOption.
                                if (filterControl.IsPickerVisible)
                                {
                                    filter.SelectedOption = filterControl.SelectedPickerIndex;
                                }
                                else if (filterControl.IsTextVisible)
                                {
                                    filter.SelectedTextValue = filterControl.SelectedTextValue;
                                }
                                else if (filterControl.IsNumberVisible)
                                {
                                    filter.SelectedNumberValue = filterControl.SelectedNumberValue;
                                }
                                else if(filterControl.IsRangeVisible)
                                {
                                    filter.SelectedRangeMinValue = filterControl.SelectedRangeMinValue;
                                    filter.SelectedRangeMaxValue = filterControl.SelectedRangeMaxValue;
                                }
                                else if(filterControl.IsBrowserVisible)
                                {
                                    filter.SelectedBrowserValue = filterControl.SelectedBrowserValue;
                                    filter.SelectedBrowserDisplayValue = filterControl.BrowserDisplayValue;
                                }
                                else if (filterControl.IsCheckboxVisible)
                                {
                                    filter.SelectedBoolValue = filterControl.SelectedBoolValue;
                                }
                            }
                        }
                    }
                }

                // This block reads _filterData.Sorting without a null check, so _filterData and
                // its Sorting must be set before Apply runs.
                if (_filterData.Sorting.SortingColumns != null && _filterData.Sorting.SortingColumns.Any())
                {
                    var sortingControl = Filters.FirstOrDefault(x => x.Identifier.Equals("sort", StringComparison.OrdinalIgnoreCase));
                    if (sortingControl != null && sortingControl.SelectedPickerIndex >= 0 && sortingControl.PickerItems.Any())
                    {
                        // The column key is found by position: picker index 2 selects the third
                        // key in SortingColumns. This relies on the picker items being listed in
                        // the same order as the dictionary's keys.
                        _filterData.Sorting.SelectedColumn = _filterData.Sorting.SortingColumns.ElementAt(sortingControl.SelectedPickerIndex).Key;
                    }
                }

                // The caller receives the same _filterData instance that was just changed in
                // place.
                _applyFilter.Invoke(_filterData);
                await Close(true);
            });
        }

        public ICommand SummaryTapCommand => new Command<SummaryCellModel>(OnSummaryTapCommand);

        /// <summary>
        /// A summary tap hands the cell to _applySummary and starts closing the popup without
        /// awaiting it. If no summary callback is set, the tap does nothing.
        /// </summary>
        private void OnSummaryTapCommand(SummaryCellModel cell)
        {
            if (_applySummary != null)
            {
                _applySummary.Invoke(cell);
                Close(true);
            }
        }

        #endregion

        #region Methods
        
        /// <summary>
        /// Called when a browser returns a value. It clears the wait flag and shows the value and
        /// its display text on the matching control. It also marks that control active so the
        /// choice counts as set.
        /// </summary>
        private void OnBrowserCallBack(Filter filter, string browserValue, string displayValue)
        {
            if (filter != null)
            {
                _waitingForBrowser = false;
                //when result is received set in UI
                var filterControl = GetFilterItemForIdentifier(filter.Identifier);
                if (filterControl != null)
                {
                    filterControl.SelectedBrowserValue = browserValue;
                    filterControl.BrowserDisplayValue = displayValue;
                    filterControl.IsActive = true;
                }
            }
        }

        private void OnBrowserRequested(string filterIdentifier, string parameter)
        {
            // While a browser request is pending, further taps are ignored so a second browser
            // cannot be opened.
            if (_waitingForBrowser)
            {
                return;
            }

            var filter = GetFilterForIdentifier(filterIdentifier);
            if (filter != null)
            {
                _waitingForBrowser = true;

                if (filter.BrowserRequested != null)
                {
                    filter.BrowserRequested(filter);
                }

                // The timer clears the wait flag after 5 seconds in case no callback arrives.
                // Returning false makes it fire only once.
                Device.StartTimer(TimeSpan.FromSeconds(5), () => {
                    _waitingForBrowser = false;
                    return false;
                });
            }
        }

        /// <summary>
        /// Opens the number or range keypad drawer for the tapped control. When the same identifier
        /// is tapped twice in a row (reTap), the picker's value is left as it is instead of being
        /// reloaded from the control, so partially typed input survives.
        /// </summary>
        private async void OnKeyPadRequested(string filterIdentifier, string parameter)
        {
            var reTap = false;
            if (_keyPadIdentifier != null && _keyPadIdentifier.Equals(filterIdentifier))
            {
                reTap = true;
            }
            _keyPadIdentifier = filterIdentifier;

            var filter = GetFilterItemForIdentifier(_keyPadIdentifier);

            if (filter != null)
            {
                if(filter.IsNumberVisible)
                {
                    if (_numberPicker == null)
                    {
                        // Resolved from the container and cast to the concrete type. The Submitted
                        // handler is attached only once, when the picker is first created.
                        _numberPicker = IoC.Container.Resolve<INumericInputPickerViewModel>() as NumericInputPickerViewModel;
                        _numberPicker.Submitted = OnNumberPickerSubmitted;
                    }
                    _numberPicker.SetTitle(filter.Caption);
                    // The drawer is shown through ExecuteIfNotBusy and is not awaited. The value,
                    // decimal and negative settings and the focus below are therefore applied
                    // while the drawer is opening.
                    ExecuteIfNotBusy(async () =>
                    {
                        await _navigationService.ShowDrawer<INumericInputPickerViewModel>(_numberPicker, null);
                    });
                    
                    if(!reTap)
                    {
                        _numberPicker.SetValue(filter.SelectedNumberValue);
                    }
                   
                    _numberPicker.EnableDecimals(filter.AllowDecimals);
                    _numberPicker.EnableNegatives(filter.AllowNegatives);
                    _numberPicker.Focus();
                }
                else if(filter.IsRangeVisible)
                {
                    if (_rangePicker == null)
                    {
                        _rangePicker = IoC.Container.Resolve<INumericRangeInputViewModel>() as NumericRangeInputViewModel;
                        _rangePicker.Submitted = OnRangePickerSubmitted;
                    }
                    _rangePicker.SetTitle(filter.Caption);
                    ExecuteIfNotBusy(async () =>
                    {
                        await _navigationService.ShowDrawer<INumericRangeInputViewModel>(_rangePicker, null);
                    });
                    
                    if(!reTap)
                    {
                        _rangePicker.SetValue(filter.SelectedRangeMinValue, filter.SelectedRangeMaxValue);
                    }
                    _rangePicker.EnableDecimals(filter.AllowDecimals);
                    _rangePicker.EnableNegatives(filter.AllowNegatives);
                    // The parameter picks which end of the range gets focus: exactly RangeMin
                    // focuses the minimum, and any other value focuses the maximum.
                    if( "RangeMin".Equals(parameter))
                        _rangePicker.FocusMin();
                    else
                        _rangePicker.FocusMax();
                }
            }
        }

        /// <summary>
        /// Looks up the data-side Filter with case-sensitive matching. It returns null when the
        /// identifier, the filter data or its list is missing.
        /// </summary>
        private Filter GetFilterForIdentifier(string filterIdentifier)
        {
            if (filterIdentifier != null && _filterData != null && _filterData.Filters != null)
            {
                return _filterData.Filters.FirstOrDefault(x => x.Identifier.Equals(filterIdentifier));
            }
            return null;
        }

        /// <summary>
        /// The same lookup over the UI-side FilterItem controls.
        /// </summary>
        private FilterItem GetFilterItemForIdentifier(string filterIdentifier)
        {
            if (filterIdentifier != null && Filters != null)
            {
                return Filters.FirstOrDefault(x => x.Identifier.Equals(filterIdentifier));
            }
            return null;
        }

        /// <summary>
        /// Rebuilds SummaryList from _summaryDataFunction, grouping rows by SectionHeader in the
        /// order headers first appear. For example, rows with headers A, B, A give two groups, and
        /// A holds two cells. The list is replaced before the await, so the summary tab shows an
        /// empty list while loading.
        /// </summary>
        private async void GetSummaryData()
        {
            if (_summaryDataFunction != null)
            {
                IsLoading = true;
                SummaryList = new ObservableCollection<GroupingCollection<SummaryCellModel>>();
                var summaryData = await _summaryDataFunction();
                if(summaryData != null)
                {
                    foreach (var summaryModel in summaryData)
                    {
                        var group = SummaryList.FirstOrDefault(g => g.GroupHeader.Equals(summaryModel.SectionHeader));
                        if (group == null)
                        {
                            group = new GroupingCollection<SummaryCellModel>(summaryModel.SectionHeader);
                            SummaryList.Add(group);
                        }

                        SummaryCellModel item = new SummaryCellModel(summaryModel);
                        group.Add(item);
                    }
                }
               
            }
            // Reached even when no summary function is set, so the loading flag never stays on.
            IsLoading = false;
        }

        #endregion

        #region Fields
        
        private readonly INavigationService _navigationService;

        /// <summary>
        /// Shared by Apply, Reset, the sort-direction handlers and the browser lookup. It is
        /// changed in place and then handed to _applyFilter.
        /// </summary>
        private FilterData _filterData;
        private Func<Task<List<SummaryModel>>> _summaryDataFunction;
        private Action<FilterData> _applyFilter;
        /// <summary>
        /// Receives the tapped SummaryCellModel from the summary tab.
        /// </summary>
        private Action<object> _applySummary;
        /// <summary>
        /// Set when a browser is requested, and cleared by the browser callback, by Apply or by the
        /// 5-second timer.
        /// </summary>
        private bool _waitingForBrowser;

        private bool _isListVisible;
        private Color _listColor;
        private Color _summaryColor;
        private bool _isLoadingSummary;
        private bool _hasSummary;
        private bool _isSortingDirectionVisible;
        private Color _ascendingColor;
        private Color _descendingColor;
        private ObservableCollection<FilterItem> _filters;
        private ObservableCollection<GroupingCollection<SummaryCellModel>> _summaryList;
        private bool _isAppaplyVisible;

        private NumericInputPickerViewModel _numberPicker;
        private NumericRangeInputViewModel _rangePicker;
        /// <summary>
        /// The identifier the keypad was last opened for, used to spot a repeated tap on the same
        /// control.
        /// </summary>
        private string _keyPadIdentifier;

        #endregion

    }
}
