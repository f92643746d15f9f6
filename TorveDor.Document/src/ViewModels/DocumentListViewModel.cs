/*
 * Drives a document list screen that shows either a paged flat list or a summary of document
 * counts grouped by category, scoped by the DocumentMonitorItem in Parameter. Source works out
 * which entity Parameter points at, and that one value picks the server filter, the saved view
 * mode, the title subtitle and which buttons appear. OnInitialized builds the filter and sorting
 * state from saved settings, then calls GetData, which loads the list through GetDataWithFilter
 * and then fills the summary through PopulateSummaryTable. Search, filter changes, commands and
 * "NotesRefresh" messages all reload through the same path. Tapping a cell opens the document, and
 * tapping a summary row opens a new instance of this screen scoped to one document type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.App.ViewModels.WebViewer;
using CyveTix.Helpers;
using CyveTix.Helpers.Collections;
using CyveTix.Synergy.Interfaces;
using TorveDor.Document.Constants;
using TorveDor.Document.Controls.CellModels;
using TorveDor.Document.DataSources;
using TorveDor.Document.Models;
using TorveDor.Document.Repositories;
using TorveDor.Document.Views;
using Xamarin.Forms;
using IFilter = CyveTix.Helpers.IFilter;

namespace TorveDor.Document.ViewModels
{
    public class DocumentListViewModel : BaseViewModel, IDocumentListViewModel, IDocumentListCellDelegate
    {
        /// <summary>
        /// Keys of the involvement filter's options; InitFilter turns the selected key into a
        /// Creator, Modifier or PersonID server filter.
        /// </summary>
        private const int CreatorOption = 0;
        private const int ModifierOption = 1;
        private const int PersonOption = 2;
        /// <summary>
        /// Identifier of the involvement filter inside FilterData, used both to find it in
        /// InitFilter and as its key in the saved FilterSettings.
        /// </summary>
        private const string InvolvementFilter = "Involvement";
        private const string DocumentTypeFilter = "DocumentType";

        private readonly INavigationService _navigationService;
        private readonly IDocumentRepository _documentRepository;
        private readonly IApplicationInfo _applicationInfo;
        /// <summary>
        /// Search currently requested from the overlay, or null when no search is active;
        /// PopulateSummaryTable clears it so summary mode never carries a search over.
        /// </summary>
        private SearchParameter _searchParameter;
        private bool _initialized;
        private readonly IDocumentSettingsDataSource _settingsDataSource;
        private DocumentsViewMode _selectedViewMode;
        private FilterData _filterData;
        private int? _documentType;
        /// <summary>
        /// True only when Parameter is set, has no opportunity and no document type, and the device
        /// is not a phone; it decides whether the summary switch is a separate button or a titlebar
        /// button.
        /// </summary>
        private bool _isInMonitorTab;

        private bool _isSummaryButtonVisible;
        private RoundButtonViewModel _addButton;
        private double _filterHeight;
        private IconLabelButtonViewModel _searchButton;
        private IconLabelButtonViewModel _viewSwitchButton;
        private SearchOverlayViewModel _searchOverlay;
        private FilterControlViewModel _filter;
        private TitlebarViewModel _titlebar;
        private DocumentMonitorItem _parameter;
        private bool _isModePanelVisible;
        private DocumentListView _view;
        private bool _isAddButtonVisible;
        private bool _isRefreshing;
        private bool _isRetrievingNextPage;
        private bool _isEndOfList;
        private bool _loadingOverlayIsVisible;
        private bool _isFilterVisible;
        /// <summary>
        /// Flat list of loaded document cells; fresh loads clear it and next-page loads append to
        /// it.
        /// </summary>
        private ObservableRangeCollection<DocumentListCellModel> _documentList;
        /// <summary>
        /// Grouped summary cells, one group per section header, replaced as a whole on each summary
        /// load.
        /// </summary>
        private ObservableCollection<GroupingCollection<DocumentSummaryCellModel>> _summaryList;
        private bool _documentListVisible = true;
        private bool _documentSummaryVisible;
        private Color _listModeColor;
        private Color _summaryModeColor;

        public bool IsSummaryButtonVisible
        {
            get => _isSummaryButtonVisible;
            set
            {
                if (_isSummaryButtonVisible == value)
                {
                    return;
                }

                _isSummaryButtonVisible = value;
                RaisePropertyChanged(() => IsSummaryButtonVisible);
            }
        }

        #region properties

        public RoundButtonViewModel AddButton
        {
            get => _addButton;
            set
            {
                if (Equals(_addButton, value))
                {
                    return;
                }
                _addButton = value;

                RaisePropertyChanged(() => AddButton);
            }
        }

        public double FilterHeight
        {
            get => _filterHeight;
            set
            {
                if (_filterHeight == value)
                {
                    return;
                }

                _filterHeight = value;
                RaisePropertyChanged(()=> FilterHeight);
            }
        }

        public IconLabelButtonViewModel SearchButton
        {
            get => _searchButton;
            set
            {
                if (Equals(_searchButton, value))
                {
                    return;
                }

                _searchButton = value;
                RaisePropertyChanged(() => SearchButton);
            }
        }

        public IconLabelButtonViewModel ViewSwitchButton
        {
            get => _viewSwitchButton;
            set
            {
                if (Equals(_viewSwitchButton, value))
                {
                    return;
                }

                _viewSwitchButton = value;
                RaisePropertyChanged(() => ViewSwitchButton);
            }
        }

        /// <summary>
        /// Raises SearchCommand too because command properties build a new Command on each read, so
        /// bindings pick up a new instance when this is raised.
        /// </summary>
        public SearchOverlayViewModel SearchOverlay
        {
            get => _searchOverlay;
            set
            {
                if (Equals(_searchOverlay, value))
                {
                    return;
                }

                _searchOverlay = value;
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => SearchOverlay);
            }
        }

        public FilterControlViewModel Filter
        {
            get => _filter;
            set
            {
                if (Equals(_filter, value))
                {
                    return;
                }

                _filter = value;
                RaisePropertyChanged(() => Filter);
            }
        }

        public TitlebarViewModel Titlebar
        {
            get => _titlebar;
            set
            {
                if (Equals(_titlebar, value))
                {
                    return;
                }

                _titlebar = value;
                RaisePropertyChanged(() => Titlebar);
            }
        }

        /// <summary>
        /// Raises Source, SummaryDetailMode and EntityIsProject as well, since all three are
        /// computed from this object and would otherwise show stale values.
        /// </summary>
        public DocumentMonitorItem Parameter
        {
            get => _parameter;
            set
            {
                if (Equals(_parameter, value))
                {
                    return;
                }

                _parameter = value;
                RaisePropertyChanged(() => Source);
                RaisePropertyChanged(() => SummaryDetailMode);
                RaisePropertyChanged(() => EntityIsProject);
                RaisePropertyChanged(() => Parameter);
            }
        }

        /// <summary>
        /// Raises ViewSwitchCommand as well so its binding is refreshed whenever the panel opens or
        /// closes.
        /// </summary>
        public bool IsModePanelVisible
        {
            get => _isModePanelVisible;
            set
            {
                if (_isModePanelVisible == value)
                {
                    return;
                }

                _isModePanelVisible = value;
                RaisePropertyChanged(() => ViewSwitchCommand);
                RaisePropertyChanged(() => IsModePanelVisible);
            }
        }

        public DocumentListView View
        {
            get => _view;
            set
            {
                if (Equals(_view, value))
                {
                    return;
                }

                _view = value;
                RaisePropertyChanged(() => ViewSwitchCommand);
                RaisePropertyChanged(() => View);
            }
        }

        public bool IsAddButtonVisible
        {
            get => _isAddButtonVisible;
            set
            {
                if (_isAddButtonVisible == value)
                {
                    return;
                }

                _isAddButtonVisible = value;
                RaisePropertyChanged(() => IsAddButtonVisible);
            }
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                if (_isRefreshing == value)
                {
                    return;
                }

                _isRefreshing = value;
                RaisePropertyChanged(() => IsRefreshing);
            }
        }

        public bool IsRetrievingNextPage
        {
            get => _isRetrievingNextPage;
            set
            {
                if (_isRetrievingNextPage == value)
                {
                    return;
                }

                _isRetrievingNextPage = value;
                RaisePropertyChanged(() => IsRetrievingNextPage);
            }
        }

        /// <summary>
        /// Raises NextPageCommand as well; HandleNextPageCommand reads this flag, so no further
        /// page is fetched once the end is reached.
        /// </summary>
        public bool IsEndOfList
        {
            get => _isEndOfList;
            set
            {
                if (_isEndOfList == value)
                {
                    return;
                }

                _isEndOfList = value;
                RaisePropertyChanged(() => NextPageCommand);
                RaisePropertyChanged(() => IsEndOfList);
            }
        }

        public bool LoadingOverlayIsVisible
        {
            get => _loadingOverlayIsVisible;
            set
            {
                if (_loadingOverlayIsVisible == value)
                {
                    return;
                }
                _loadingOverlayIsVisible = value;
                RaisePropertyChanged(() => LoadingOverlayIsVisible);
            }
        }

        public bool IsFilterVisible
        {
            get => _isFilterVisible;
            set
            {
                if (_isFilterVisible == value)
                {
                    return;
                }

                _isFilterVisible = value;
                RaisePropertyChanged(() => IsFilterVisible);
            }
        }

        public ObservableRangeCollection<DocumentListCellModel> DocumentList
        {
            get => _documentList;
            set
            {
                if (Equals(_documentList, value))
                {
                    return;
                }

                _documentList = value;
                RaisePropertyChanged(() => DocumentList);
            }
        }

        /// <summary>
        /// Uses ReferenceEquals, so assigning a new collection always notifies even if it holds the
        /// same items; PopulateSummaryTable relies on this when it replaces the list.
        /// </summary>
        public ObservableCollection<GroupingCollection<DocumentSummaryCellModel>> SummaryList
        {
            get => _summaryList;
            set
            {
                if (ReferenceEquals(_summaryList, value))
                {
                    return;
                }

                _summaryList = value;
                RaisePropertyChanged(() => SummaryList);
            }
        }

        public bool DocumentListVisible
        {
            get => _documentListVisible;
            set
            {
                if (_documentListVisible == value)
                {
                    return;
                }

                _documentListVisible = value;
                RaisePropertyChanged(() => DocumentListVisible);
            }
        }

        public bool DocumentSummaryVisible
        {
            get => _documentSummaryVisible;
            set
            {
                if (_documentSummaryVisible == value)
                {
                    return;
                }

                _documentSummaryVisible = value;
                RaisePropertyChanged(() => DocumentSummaryVisible);
            }
        }

        /// <summary>
        /// Each read calls SvgIconLoader.GetStream again, so ReflectViewMode gets a fresh stream
        /// every time it sets the switch button icon.
        /// </summary>
        public System.IO.Stream ListIcon => SvgIconLoader.GetStream(GetType(), DocumentIcons.ListView);
        public System.IO.Stream SummaryIcon => SvgIconLoader.GetStream(GetType(), DocumentIcons.SummaryView);
        public string ListLabel => Translator.Translate("24737", "List");
        public string SummaryLabel => Translator.Translate("25", "Summary");

        public Color ListModeColor
        {
            get => _listModeColor;
            set
            {
                if (_listModeColor == value)
                {
                    return;
                }

                _listModeColor = value;
                RaisePropertyChanged(() => ListModeColor);
            }
        }

        public Color SummaryModeColor
        {
            get => _summaryModeColor;
            set
            {
                if (_summaryModeColor == value)
                {
                    return;
                }

                _summaryModeColor = value;
                RaisePropertyChanged(() => SummaryModeColor);
            }
        }

        /// <summary>
        /// Checks the entity ids in a fixed order and returns the first one set, so an item with
        /// both an account and a contact counts as Account. Returns None for a null Parameter or
        /// when no id is set; ids count as set when not Guid.Empty, not an empty string, or above
        /// zero.
        /// </summary>
        private DocumentSource Source
        {
            get
            {
                if (Parameter == null)
                {
                    return DocumentSource.None;
                }

                if (!Parameter.AccountId.Equals(Guid.Empty))
                {
                    return DocumentSource.Account;
                }
                if (!Parameter.ContactId.Equals(Guid.Empty))
                {
                    return DocumentSource.Contact;
                }
                if (!Parameter.ProjectId.Equals(string.Empty))
                {
                    return DocumentSource.Project;
                }
                if (!Parameter.ItemCode.Equals(string.Empty))
                {
                    return DocumentSource.Item;
                }
                if (Parameter.ResourceId > 0)
                {
                    return DocumentSource.Employee;
                }
                if (Parameter.OpportunityId > 0)
                {
                    return DocumentSource.Opportunity;
                }

                return DocumentSource.None;
            }
        }

        /// <summary>
        /// False when there is no Parameter; true only for screens opened from a summary row by
        /// SummaryTapped.
        /// </summary>
        public bool SummaryDetailMode => Parameter?.SummaryDetailMode ?? false;

        /// <summary>
        /// Saves a changed mode under the setting for the current Source, so each entity type
        /// remembers its own list or summary choice; None is not saved. ReflectViewMode runs even
        /// when the value is unchanged, so assigning the same mode still rebuilds the titlebar
        /// buttons and colors.
        /// </summary>
        public DocumentsViewMode SelectedViewMode
        {
            get => _selectedViewMode;
            set
            {
                if (_selectedViewMode != value)
                {
                    _selectedViewMode = value;
                    RaisePropertyChanged(() => SelectedViewMode);
                    switch (Source)
                    {
                        case DocumentSource.Account:
                            _settingsDataSource.AccountDocumentsViewMode = value;
                            break;
                        case DocumentSource.Contact:
                            _settingsDataSource.ContactDocumentsViewMode = value;
                            break;
                        case DocumentSource.Item:
                            _settingsDataSource.ItemDocumentsViewMode = value;
                            break;
                        case DocumentSource.Project:
                            _settingsDataSource.ProjectDocumentsViewMode = value;
                            break;
                        case DocumentSource.Employee:
                            _settingsDataSource.EmployeeDocumentsViewMode = value;
                            break;
                        case DocumentSource.Opportunity:
                            _settingsDataSource.OpportunityDocumentsViewMode = value;
                            break;
                    }
                }

                ReflectViewMode();
            }
        }
        #endregion

        #region commands
        public ICommand AddCommand { get; }

        /// <summary>
        /// Opens the document type picker with this view model as BackTo and prefills the new
        /// document with the account, or with the opportunity when no account is set; the account
        /// wins when both are present.
        /// </summary>
        private async void HandleAddCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "AddTapped");
            DocumentTypeListParameter parameter = new DocumentTypeListParameter();
            parameter.BackTo = this;
            if (Parameter != null && !Parameter.AccountId.Equals(Guid.Empty))
            {
                parameter.PrefillData.Add(new DocumentPrefillObject()
                {
                    PropertyName = "AssociateID",
                    Value = Parameter.AccountId,
                    DisplayValue = Parameter.AccountName
                });
            }
            else if (Parameter != null && Parameter.OpportunityId > 0)
            {
                parameter.PrefillData.Add(new DocumentPrefillObject()
                {
                    PropertyName = "OpportunityID",
                    Value = Parameter.OpportunityId,
                    DisplayValue = Parameter.OpportunityDescription
                });
            }
            await _navigationService.NavigateTo<IDocumentTypeListViewModel>(parameter);
        }
        /// <summary>
        /// Appends the next page only while IsEndOfList is false; GetData with isNext true keeps
        /// the current items and adds to them.
        /// </summary>
        public ICommand NextPageCommand => new Command(HandleNextPageCommand);
        private void HandleNextPageCommand()
        {
            if (!IsEndOfList)
            {
                GetData(false, true);
            }
        }

        public ICommand SearchCommand => new Command(HandleSearchCommand);

        /// <summary>
        /// Toggles the overlay, and when it has just become visible focuses its input and closes
        /// the mode panel so the two never overlap.
        /// </summary>
        private void HandleSearchCommand()
        {
            if (SearchOverlay != null)
            {
                SearchOverlay.ShowHide();
                if (SearchOverlay.Visible)
                {
                    SearchOverlay.SetFocus();
                    HideModePanel();
                }
            }
        }

        public ICommand CloseModePanelCommand => new Command(OnCloseModePanelCommand);

        public void OnCloseModePanelCommand()
        {
            HideModePanel();
        }

        public ICommand ViewSwitchCommand => new Command(HandleViewSwitchCommand);

        /// <summary>
        /// Opens the mode panel by making it visible at opacity 0 and fading to 1; needs View to be
        /// set, because the panel is taken from it.
        /// </summary>
        private void HandleViewSwitchCommand()
        {
            if (!IsModePanelVisible)
            {
                IsModePanelVisible = true;
                Grid modePanel = View.GetModePanel();
                modePanel.Opacity = 0;
                modePanel.FadeTo(1);
            }
            else
            {
                HideModePanel();
            }
        }

        public ICommand ListModeCommand => new Command(HandleListModeCommand);

        /// <summary>
        /// Sets the mode before hiding the panel and reloading, so ReflectViewMode has already
        /// swapped the visible collection when the list reloads with the loading overlay.
        /// </summary>
        private async void HandleListModeCommand()
        {
            SelectedViewMode = DocumentsViewMode.List;
            HideModePanel();
            await GetDataWithFilter(_filterData, true);
        }

        public ICommand SummaryModeCommand => new Command(HandleSummaryModeCommand);

        /// <summary>
        /// Only the summary is reloaded here; the flat list keeps whatever it last held.
        /// </summary>
        private async void HandleSummaryModeCommand()
        {
            SelectedViewMode = DocumentsViewMode.Summary;
            HideModePanel();
            await PopulateSummaryTable();
        }

        public ICommand RefreshCommand => new Command(HandleRefreshCommand);

        private void HandleRefreshCommand()
        {
            GetData(true, false);
        }
        #endregion

        /// <summary>
        /// Builds the buttons, overlay, filter control and titlebar in an order the later code
        /// needs: SearchButton must exist before the overlay is given its view, and
        /// ViewSwitchButton, Titlebar and SearchOverlay must exist before OnInitialized sets
        /// SelectedViewMode, because ReflectViewMode reads them without null checks.
        /// </summary>
        public DocumentListViewModel(INavigationService navigationService,
                                     IDocumentRepository documentRepository,
                                     IDocumentSettingsDataSource settingsDataSource,
                                     IApplicationInfo applicationInfo)
        {
            _settingsDataSource = settingsDataSource;
            _navigationService = navigationService;
            _documentRepository = documentRepository;
            _applicationInfo = applicationInfo;
            DocumentList = new ObservableRangeCollection<DocumentListCellModel>();
            AnalyticsScreenName = "DocumentList";
            SearchButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Search))
            {
                Command = SearchCommand
            };
            ViewSwitchButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.VerticalDots))
            {
                Command = ViewSwitchCommand
            };
            SearchOverlay = new SearchOverlayViewModel(Translator.Translate("40505", "Search Documents"), false, AnalyticsScreenName);
            SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;
            SearchOverlay.SetSearchButton(SearchButton.View);
            Filter = new FilterControlViewModel(_navigationService);
            AddCommand = new Command(HandleAddCommand);
            AddButton = new RoundButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Plus))
            {
                Command = AddCommand
            };
            Titlebar = new TitlebarViewModel(Translator.Translate("8550", "Documents"), false, true);
            // The add button is offered only when the server version is at least
            // DocumentConstants.DocumentFlowMinimalVersion; OnInitialized can still hide it
            // through Parameter.HideAddButton.
            IsAddButtonVisible = applicationInfo.ServerInfo.ServerVersion >= DocumentConstants.DocumentFlowMinimalVersion;
            // Each of these three senders can publish "NotesRefresh"; any of them reloads the
            // first page without the refresh spinner so edits show up in the list.
            MessagingCenter.Subscribe<DocumentEditViewModel>(this, "NotesRefresh", (sender) =>
            {
                GetData(false, false);
            });

            MessagingCenter.Subscribe<DocumentCardViewModel>(this, "NotesRefresh", (sender) =>
            {
                GetData(false, false);
            });

            MessagingCenter.Subscribe<NoteEditViewModel>(this, "NotesRefresh", (sender) =>
            {
                GetData(false,false);
            });
        }

        /// <summary>
        /// Runs once the screen is ready and reads Parameter to set up everything else: the
        /// monitor-tab flag, the saved view mode, the subtitle, the filter and sorting controls,
        /// and the add button. It then starts the first load.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            // The overlay needs the page from the base class before it can show itself.
            SearchOverlay.Page =  _page;
            FilterSettings savedFilterSettings = _settingsDataSource.DocumentListFilters;

            FilterHeight = 0;
            IsFilterVisible = false;

            // When Parameter is null, Parameter?.OpportunityId is null and so unequal to 0, which
            // makes the whole expression false. The null-id clause can only hold when Parameter is
            // null, because AccountId is a Guid. Example: a tablet with an account set,
            // OpportunityId 0 and no DocumentTypeID gives true; the same on a phone gives false.
            _isInMonitorTab = !(Parameter?.OpportunityId != 0 || 
                               Parameter?.DocumentTypeID != null ||
                               (Parameter?.AccountId == null &&
                                Parameter?.ContactId == null &&
                                Parameter?.ResourceId == null &&
                                Parameter?.ItemCode == null) ||
                                     Device.Idiom == TargetIdiom.Phone);

            if (Parameter != null)
            {
                AnalyticsScreenName = Parameter.ScreenName;
            }
            // Set before the filter branches below; ReflectViewMode may already set FilterHeight
            // to 48 for the summary button, after it was reset to 0 above.
            SelectedViewMode = GetViewMode();
            Titlebar?.ShowHide(Device.Idiom == TargetIdiom.Phone || !_isInMonitorTab);
            SearchOverlay?.SetInMonitorTab(_isInMonitorTab);

            // Only the first matching case sets the subtitle, so the employee filter setup below
            // runs only when no document type, account name, project or opportunity was matched
            // first.
            if (Parameter?.DocumentTypeID != null)
            {
                Titlebar?.SetSubTitle(Parameter?.DocumentTypeDescription);
            }
            else if (!string.IsNullOrEmpty(Parameter?.AccountName))
            {
                Titlebar?.SetSubTitle(Parameter.AccountName);
            }
            else if (!string.IsNullOrEmpty(Parameter?.ProjectId))
            {
                Titlebar?.SetSubTitle(Parameter.ProjectId);
            }
            else if (Parameter != null && Parameter.OpportunityId > 0)
            {
                Titlebar?.SetSubTitle(Parameter.OpportunityDescription);
            }
            else if (Parameter?.ResourceId > 0)
            {
                // The person's name comes from the free-form Parameters dictionary; without that
                // key the subtitle is cleared.
                if (Parameter.Parameters.ContainsKey(MonitorParameters.PersonName))
                {
                    Titlebar?.SetSubTitle(Parameter.Parameters[MonitorParameters.PersonName].ToString());
                }
                else
                {
                    Titlebar.SetSubTitle(string.Empty);
                }
                // Employee screens get an involvement filter (Creator, Modifier or Person) plus
                // sorting; both are hidden in summary detail mode. The saved choice is restored,
                // for example a saved Involvement value of 2 preselects Person, and Creator is the
                // default.
                IsFilterVisible = !SummaryDetailMode;
                FilterHeight = 48;

                _filterData = new FilterData();
                _filterData.Filters.Add(new Filter
                {
                    Identifier = InvolvementFilter,
                    Caption = Translator.Translate("237", InvolvementFilter),
                    SelectedOption = savedFilterSettings != null && savedFilterSettings.SelectedFilters.ContainsKey(InvolvementFilter) ? savedFilterSettings.SelectedFilters[InvolvementFilter] : 0,
                    Icon = SvgIconLoader.GetStream(CoreIcons.Role),
                    Options = new Dictionary<int, string>
                    {
                        { CreatorOption, Translator.Translate("257", "Creator") },
                        { ModifierOption, Translator.Translate("373", "Modifier") },
                        { PersonOption, Translator.Translate("12", "Person") }
                    }
                });

                // Saved sorting applies when any saved settings exist; otherwise the default is
                // newest last-modified first.
                _filterData.Sorting.IsDescending = savedFilterSettings != null ? savedFilterSettings.SortingDescending : true;
                _filterData.HasSummary = false;
                _filterData.HasSorting = true;
                _filterData.Sorting.SelectedColumn = savedFilterSettings != null ? savedFilterSettings.SelectedSorting : (int)SortingOption.DocumentLastModified;
                _filterData.Sorting.SortingColumns = new Dictionary<int, string>
                {
                    { (int)SortingOption.DocumentLastModified, Translator.Translate("31394", "Modified") },
                    { (int)SortingOption.DocumentCreated, Translator.Translate("17864", "Created") }
                };
                Filter.IsVisible = !SummaryDetailMode;
                // Filter.Init gives ApplyFilter as the callback, so each later filter change goes
                // through ApplyFilter and reloads.
                Filter.Init(_filterData, ApplyFilter);
            }
            else if (Parameter != null)
            {
                // Other entity screens without a document type get sorting only, with HasSummary
                // true. With a document type, _filterData stays null and GetDataWithFilter falls
                // back to last-modified descending.
                if (!Parameter.DocumentTypeID.HasValue)
                {
                    IsFilterVisible = true;
                    FilterHeight = 48;
                    _filterData = new FilterData();
                    _filterData.Sorting.IsDescending = savedFilterSettings != null ? savedFilterSettings.SortingDescending : true;
                    _filterData.HasSummary = true;
                    _filterData.Sorting.SelectedColumn = savedFilterSettings != null ? savedFilterSettings.SelectedSorting : (int)SortingOption.DocumentLastModified;
                    _filterData.Sorting.SortingColumns = new Dictionary<int, string>
                    {
                        { (int)SortingOption.DocumentLastModified, Translator.Translate("31394", "Modified") },
                        { (int)SortingOption.DocumentCreated, Translator.Translate("17864", "Created") }
                    };
                    Filter.IsVisible = true;
                    Filter.Init(_filterData, ApplyFilter);
                }
            }

            if (Parameter != null && Parameter.HideAddButton)
            {
                IsAddButtonVisible = false;
            }

            // GetData is async void, so this returns before loading finishes.
            GetData();
            _initialized = true;
        }

        /// <summary>
        /// Keeps the new filter state, saves each filter's selected option by identifier plus the
        /// sorting, and reloads from the first page. The saved settings are one shared value, so a
        /// choice made on one entity's screen is restored on the next screen that reads it.
        /// Identifiers must be unique, since Dictionary.Add throws on a duplicate key.
        /// </summary>
        private void ApplyFilter(FilterData filter)
        {
            _filterData = filter;
            FilterSettings newSavedFilterSettings = new FilterSettings();
            newSavedFilterSettings.SelectedFilters = new Dictionary<string, int>();
            foreach (Filter f in filter.Filters)
            {
                newSavedFilterSettings.SelectedFilters.Add(f.Identifier, f.SelectedOption);
            }
            
            newSavedFilterSettings.SelectedSorting = filter.Sorting.SelectedColumn;
            newSavedFilterSettings.SortingDescending = filter.Sorting.IsDescending;

            _settingsDataSource.DocumentListFilters = newSavedFilterSettings;
            _documentType = null;

            GetData();
            Filter?.UpdateHeader(filter);
        }

        /// <summary>
        /// Cancels outstanding repository requests when the screen goes away, so results do not
        /// arrive for a screen that is no longer shown.
        /// </summary>
        protected override void OnViewIsDisappearing(object sender, EventArgs e)
        {
            base.OnViewIsDisappearing(sender, e);
            _documentRepository.Cancel();
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            _documentRepository.Cancel();
        }

        /// <summary>
        /// Fades out before clearing IsModePanelVisible so the panel stays rendered while it
        /// animates; async void, so callers go on without waiting for the fade.
        /// </summary>
        private async void HideModePanel()
        {
            await View.GetModePanel().FadeTo(0);
            IsModePanelVisible = false;
        }

        /// <summary>
        /// Loads one page of documents and either replaces or extends DocumentList. isNext true
        /// appends the next page; otherwise the list is cleared after the fetch, so old items stay
        /// visible while the request runs. refreshing shows the spinner and loading overlay. The
        /// flags and busy state are reset at the end even when loading fails.
        /// </summary>
        private async Task GetDataWithFilter(FilterData filter, bool refreshing = false, bool isNext = false)
        {
            // Reset at the start so a failed request leaves paging open; only a returned page can
            // set it to true again.
            IsEndOfList = false;

            IsRefreshing = refreshing;
            LoadingOverlayIsVisible = refreshing;

            // InitFilter always returns a list; it is empty only when there is no entity,
            // involvement or summary detail filter, which picks the recent documents branch below.
            List<IFilter> filters = InitFilter(filter);
            bool reverseOrder = true;
            SortingOption sortingOption = SortingOption.DocumentLastModified;

            if (filter != null && filter.Sorting != null)
            {
                sortingOption = (SortingOption)filter.Sorting.SelectedColumn;
                reverseOrder = filter.Sorting.IsDescending;
            }

            try
            {
                List<DocumentListItem> documentList = null;

                // Three sources are tried in order: a plain term search when searching without an
                // entity, a filtered get or filtered search when filters exist, and otherwise
                // recent documents. The next-page branch calls the matching Next method of
                // whichever source the first page used.
                if (isNext)
                {
                    LoadingOverlayIsVisible = false;
                    AnalyticsCore.SendEvent(AnalyticsScreenName, "GetNextPage");
                    IsRetrievingNextPage = true;

                    // A plain search without entity passes the search-in-details option and
                    // ignores sorting.
                    if (_searchParameter != null && Parameter == null)
                    {
                        documentList = await _documentRepository.SearchNextDocumentsAsync(_searchParameter.SearchTerm,
                            _searchParameter.Option == SearchOption.SearchInDetails, null);
                    }
                    else if (filters != null && filters.Count > 0)
                    {
                        // With a search term and entity filters, the term is searched inside the
                        // filtered set using the chosen sorting.
                        documentList = _searchParameter != null ?
                            await _documentRepository.SearchNextDocumentsAsync(_searchParameter.SearchTerm, sortingOption, reverseOrder, filters) :
                            await _documentRepository.GetNextDocumentsAsync(sortingOption, reverseOrder, filters);
                    }
                    else
                    {
                        // Example: no Parameter and no search gives an empty filter list, so both
                        // the first page and later pages come from the recent documents calls.
                        documentList = await _documentRepository.GetNextRecentDocuments();
                    }

                    IsRetrievingNextPage = false;
                }
                else
                {
                    if (_searchParameter != null && Parameter == null)
                    {
                        documentList = await _documentRepository.SearchDocumentsAsync(_searchParameter.SearchTerm,
                            _searchParameter.Option == SearchOption.SearchInDetails, null);
                    }
                    else if (filters != null && filters.Count > 0)
                    {
                        documentList = _searchParameter != null ?
                            await _documentRepository.SearchDocumentsAsync(_searchParameter.SearchTerm, sortingOption, reverseOrder, filters) :
                            await _documentRepository.GetDocumentsAsync(sortingOption, reverseOrder, filters);
                    }
                    else
                    {
                        documentList = await _documentRepository.GetRecentDocuments();
                    }

                    // Cleared only after a successful fetch; if the fetch throws, the previous
                    // items stay in the list.
                    DocumentList.Clear();
                }

                if (documentList != null)
                {
                    // A page under 20 items marks the end. Example: 20 returned keeps paging open
                    // and a later scroll asks for more, while 7 returned stops it.
                    IsEndOfList = documentList.Count < 20;

                    List<DocumentListCellModel> models = new List<DocumentListCellModel>();

                    foreach (DocumentListItem item in documentList)
                    {
                        // Each cell gets this view model as its delegate, which receives
                        // AttachmentTapped, and its Tapped event goes to CellOnTapped. The sorting
                        // option is passed so the cell can match the active sort.
                        DocumentListCellModel model = new DocumentListCellModel(item, this, sortingOption);
                        model.Tapped += CellOnTapped;
                        models.Add(model);
                    }

                    DocumentList.AddRange(models);
                }
            }
            catch (Exception e)
            {
                // Errors go to the shared handler and loading goes on to the cleanup below, so the
                // spinners never stay on.
                await Utilities.HandleException(e);
            }

            // Counts the cells after loading, and passes whether a search is active so the empty
            // state can reflect it.
            CheckNoDataFound(DocumentList.Count, "", _searchParameter != null);
            IsLoading = false;
            IsRefreshing = false;
            IsRetrievingNextPage = false;
            SearchOverlay?.SetBusy(false);
            LoadingOverlayIsVisible = false;
        }

        /// <summary>
        /// Builds server filters in a fixed order: the entity filter, then the involvement filter,
        /// then in summary detail mode a Status "ne" 100 filter and the document type. AddFilter
        /// drops duplicates by name and joins later ones with "and".
        /// </summary>
        private List<IFilter> InitFilter(FilterData data)
        {
            List<IFilter> filters = new List<IFilter>();
            IFilter entityFilter = GetEntityFilter();

            if (entityFilter != null)
            {
                filters.Add(entityFilter);
            }

            IFilter involvementFilter = null;
            // The involvement filter exists only in employee screens, where Parameter is set, so
            // reading Parameter.ResourceId below has a value to use.
            Filter filter = data?.Filters?.Find(x => x.Identifier.Equals(InvolvementFilter));

            if (filter != null)
            {
                // Example with ResourceId 42: Creator gives a "Creator" string filter of "42",
                // which AddFilter drops because the employee entity filter already has that name;
                // Modifier adds "Modifier" of "42" joined with "and"; Person adds an integer
                // PersonID filter. Any other option key throws.
                switch (filter.SelectedOption)
                {
                    case CreatorOption:
                        involvementFilter = new StringFilter("Creator", Parameter.ResourceId.ToString());
                        break;
                    case ModifierOption:
                        involvementFilter = new StringFilter("Modifier", Parameter.ResourceId.ToString());
                        break;
                    case PersonOption:
                        involvementFilter = new IntegerFilter("PersonID", Parameter.ResourceId);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            AddFilter(filters, involvementFilter);

            // Summary detail screens exclude status 100 and limit results to the tapped document
            // type.
            if (SummaryDetailMode)
            {
                AddFilter(filters, new IntegerFilter("", "ne", "Status", 100));
                if (Parameter?.DocumentTypeID != null)
                {
                    AddFilter(filters, new IntegerFilter("Type", Parameter.DocumentTypeID.Value));
                }
            }

            return filters;
        }

        /// <summary>
        /// Skips a null filter or one whose Name is already in the list, so the first filter with a
        /// given name wins. Every filter after the first gets "and" as its operator; the first
        /// keeps its own.
        /// </summary>
        private void AddFilter(List<IFilter> filters, IFilter newFilter)
        {
            if (newFilter == null || filters.Any(x => x.Name == newFilter.Name))
            {
                return;
            }

            if (filters.Any())
            {
                newFilter.QueryOperator = "and";
            }
            filters.Add(newFilter);
        }

        /// <summary>
        /// True only when Parameter has a non-empty ProjectId; ReflectViewMode uses it to pick the
        /// server version that allows summary mode.
        /// </summary>
        private bool EntityIsProject
        {
            get
            {
                return Parameter != null ? 
                    !string.IsNullOrEmpty(Parameter.ProjectId) :
                    false;
            }
        }

        /// <summary>
        /// Applies SelectedViewMode to the screen: it swaps which collection is visible, colors the
        /// two mode choices from the app resources, sets the switch icon, and rebuilds the titlebar
        /// buttons.
        /// </summary>
        private void ReflectViewMode()
        {
            DocumentListVisible = SelectedViewMode == DocumentsViewMode.List;
            DocumentSummaryVisible = SelectedViewMode == DocumentsViewMode.Summary;
            // The right buttons are cleared first so the repeated calls from the SelectedViewMode
            // setter do not pile up duplicate buttons.
            Titlebar.RightButtons.Clear();
            bool hasEntityFilter = Source != DocumentSource.None;

            switch (SelectedViewMode)
            {
                case DocumentsViewMode.List:
                    ListModeColor = (Color) Application.Current.Resources["AccentColor"];
                    SummaryModeColor = (Color) Application.Current.Resources["NeutralMedium"];
                    ViewSwitchButton.Icon = ListIcon;
                    // Search is offered only in list mode and not in summary detail mode.
                    if (!SummaryDetailMode)
                        Titlebar.AddRightButton(SearchButton);
                    break;
                case DocumentsViewMode.Summary:
                    ListModeColor = (Color) Application.Current.Resources["NeutralMedium"];
                    SummaryModeColor = (Color) Application.Current.Resources["AccentColor"];
                    ViewSwitchButton.Icon = SummaryIcon;
                    // The search overlay is closed when entering summary mode, since summaries are
                    // not searchable.
                    if (SearchOverlay.Visible)
                    {
                        SearchOverlay.ShowHide();
                    }
                    break;
            }

            // Summary switching is offered only for an entity screen outside summary detail mode,
            // with server version 502.1 or later for projects and 501.0 or later for other
            // entities. Example: a project on 502.0 gets no switch, while an account on 501.0
            // does. In the monitor tab it appears as its own button with room in the filter row;
            // elsewhere it goes in the titlebar.
            if (hasEntityFilter && !SummaryDetailMode && ((EntityIsProject && _applicationInfo.ServerInfo.ServerVersion >= 502.1) || (!EntityIsProject && _applicationInfo.ServerInfo.ServerVersion >= 501.0)))
            {
                if (_isInMonitorTab)
                {
                    IsSummaryButtonVisible = true;
                    FilterHeight = 48;
                }
                else
                {
                    Titlebar.AddRightButton(ViewSwitchButton);
                }
            }
        }

        /// <summary>
        /// Does nothing outside summary mode, so GetData can call it after every list load.
        /// Otherwise it clears any search, loads the summary rows, and groups them into a new
        /// SummaryList.
        /// </summary>
        private async Task PopulateSummaryTable()
        {
            if (SelectedViewMode != DocumentsViewMode.Summary)
            {
                return;
            }

            #region Cleanup UI for Summary
            // The search state and overlay text are cleared without animation so a later list load
            // does not reuse an old search.
            _searchParameter = null;
            SearchOverlay.SearchText = string.Empty;
            SearchOverlay.Hide(animate:false, forceHide:true);
            // GetSummaryData returns an empty list on failure, so an error shows as no data.
            List<SummaryModel> summaries = await GetSummaryData();
            if (summaries == null)
                return;

            // A new collection is built each time instead of clearing the old one; the
            // ReferenceEquals setter then always notifies bindings.
            SummaryList = new ObservableCollection<GroupingCollection<DocumentSummaryCellModel>>();

            foreach (SummaryModel summaryModel in summaries)
            {
                // Groups are found by linear search on SectionHeader and keep the order in which
                // headers first appear. Example: rows with headers A, B, A give two groups, A
                // holding two cells and B one.
                GroupingCollection<DocumentSummaryCellModel> existingSummary = SummaryList.FirstOrDefault(g => g.GroupHeader != null && g.GroupHeader.Equals(summaryModel.SectionHeader));
                if (existingSummary == null)
                {
                    existingSummary = new GroupingCollection<DocumentSummaryCellModel>(summaryModel.SectionHeader);
                    SummaryList.Add(existingSummary);
                }

                DocumentSummaryCellModel model = new DocumentSummaryCellModel(new DocumentSummaryListItem((int) summaryModel.Id, summaryModel.Description, summaryModel.Count, summaryModel.SectionHeader));
                model.Tapped += CellOnTapped;
                existingSummary.Add(model);
            }
            #endregion
            // The count is of rows, not groups, so the empty state shows only when there are no
            // summary rows at all.
            CheckNoDataFound(summaries.Count);
        }

        /// <summary>
        /// Shared reload entry: always reloads the list first, then the summary, which returns at
        /// once unless summary mode is active. async void, so callers start the load without
        /// waiting for it.
        /// </summary>
        private async void GetData(bool refreshing = false, bool isNext = false)
        {
            await GetDataWithFilter(_filterData, refreshing, isNext);
            await PopulateSummaryTable();
        }

        /// <summary>
        /// Loads summary rows for the current entity, using the same filter name mapping as the
        /// list, and turns each row into a SummaryModel. On error the rows read so far, often none,
        /// are returned.
        /// </summary>
        private async Task<List<SummaryModel>> GetSummaryData()
        {
            List<SummaryModel> returnList = new List<SummaryModel>();
            try
            {
                IFilter filter = GetEntityFilter();
                string docFilterType = string.Empty;
                string docFilterValue = string.Empty;

                // Maps the entity filter's name to the summary type the repository expects, with
                // its string value as the id. ItemCode has no mapping, so item screens fall
                // through to the unfiltered summary call below.
                if (filter != null)
                {
                    docFilterValue = filter.StringValue;
                    if (filter.Name.Equals("Creator"))
                    {
                        docFilterType = "Resource";
                    }
                    else if (filter.Name.Equals("AssociateID"))
                    {
                        docFilterType = "Account";
                    }
                    else if (filter.Name.Equals("OpportunityID"))
                    {
                        docFilterType = "Opportunity";
                    }
                    else if (filter.Name.Equals("AccountContactID"))
                    {
                        docFilterType = "ContactPerson";
                    }
                    else if (filter.Name.Equals("ProjectNumber"))
                    {
                        docFilterType = "Project";
                    }
                }

                List<DocumentSummaryListItem> summaries;
                // Both a type and a value are needed for the scoped call; otherwise the summary
                // covers all documents.
                if (!string.IsNullOrWhiteSpace(docFilterType) && !string.IsNullOrWhiteSpace(docFilterValue))
                {
                    summaries = await _documentRepository.GetSummaryList(docFilterType, docFilterValue);
                }
                else
                {
                    summaries = await _documentRepository.GetSummaryList();
                }

                if (summaries != null)
                {
                    foreach (DocumentSummaryListItem summary in summaries)
                    {
                        SummaryModel summaryModel = new SummaryModel(summary.Type, summary.DocumentTypeName, summary.Count, summary.DocumentCategoryName);
                        returnList.Add(summaryModel);
                    }
                }
            }
            catch (Exception e)
            {
                await Utilities.HandleException(e);
            }

            return returnList;
        }

        /// <summary>
        /// A screen scoped to one document type is always a list; otherwise the mode saved for the
        /// current Source is used, and List when there is no entity.
        /// </summary>
        private DocumentsViewMode GetViewMode()
        {
            if (Parameter?.DocumentTypeID != null)
            {
                return DocumentsViewMode.List;
            }
            else
            {
                switch (Source)
                {
                    case DocumentSource.Account:
                        return _settingsDataSource.AccountDocumentsViewMode;
                    case DocumentSource.Contact:
                        return _settingsDataSource.ContactDocumentsViewMode;
                    case DocumentSource.Item:
                        return _settingsDataSource.ItemDocumentsViewMode;
                    case DocumentSource.Employee:
                        return _settingsDataSource.EmployeeDocumentsViewMode;
                    case DocumentSource.Opportunity:
                        return _settingsDataSource.OpportunityDocumentsViewMode;
                    case DocumentSource.Project:
                        return _settingsDataSource.ProjectDocumentsViewMode;
                    default:
                        return DocumentsViewMode.List;
                }
            }
        }
        /// <summary>
        /// Builds the single filter that limits documents to the entity chosen by Source, or null
        /// when there is none. Employees are matched as the document creator.
        /// </summary>
        private IFilter GetEntityFilter()
        {
            switch (Source)
            {
                case DocumentSource.Account:
                    return new GuidFilter("AssociateID", Parameter.AccountId);
                case DocumentSource.Contact:
                    return new GuidFilter("AccountContactID", Parameter.ContactId);
                case DocumentSource.Employee:
                    return new StringFilter("Creator", Parameter.ResourceId.ToString());
                case DocumentSource.Item:
                    // Item codes and project numbers are URL-encoded with HttpUtility.UrlEncode,
                    // for example "A 1" becomes "A+1", because they are sent as strings.
                    return new StringFilter("ItemCode", System.Web.HttpUtility.UrlEncode(Parameter.ItemCode));
                case DocumentSource.Project:
                    return new StringFilter("ProjectNumber", System.Web.HttpUtility.UrlEncode(Parameter.ProjectId));
                case DocumentSource.Opportunity:
                    return new IntegerFilter("OpportunityID", Parameter.OpportunityId);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Stores the overlay's new search and reloads with the spinner, except when no search was
        /// active and the new one is also null, so closing an unused overlay causes no reload.
        /// </summary>
        private void HandleSearchOverlaySearchStarted(object sender, SearchParameter newSearchParameter)
        {
            bool newSearchParameterIsNull = _searchParameter == null && newSearchParameter == null;
            _searchParameter = newSearchParameter;
            if (!newSearchParameterIsNull)
            {
                HideModePanel();
                GetData(true);
            }
        }

        /// <summary>
        /// Routes taps from both cell types. Summary cells open a scoped list. Document cells open
        /// a note editor, a payroll slip or the generic document screen, chosen by DocumentType.
        /// The shared _itemTapped flag and the cell's IsDoingAction block a second tap while a
        /// navigation is running.
        /// </summary>
        private async void CellOnTapped(object sender, EventArgs eventArgs)
        {
            if (sender is DocumentSummaryCellModel summaryCell && !_itemTapped)
            {
                await SummaryTapped(summaryCell);
                return;
            }

            if (sender is DocumentListCellModel cell && !_itemTapped)
            {
                // A second tap on the same cell while its action runs is dropped.
                if (cell.IsDoingAction) return;

                cell.IsDoingAction = true;
                _itemTapped = true;
                AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");
                try
                {
                    // Note cards open the note editor and payroll cards go to
                    // OpenPayrollSlipAsync; every other type goes to the "Document" entity screen
                    // by id.
                    if (cell.DocumentType == DocumentType.NotesCard)
                    {
                        AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped", "NavigatingToNotesCard");
                        await _navigationService.NavigateTo<INoteEditViewModel>(cell.Id);
                    }
                    else if (cell.DocumentType == DocumentType.PayrollCard)
                    {
                        AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped", "NavigatingToPayrollCard");
                        await OpenPayrollSlipAsync(cell);
                    }
                    else
                    {
                        AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped", "NavigatingToDocuments");
                        await _navigationService.NavigateToEntity<Guid>("Document", cell.Id);
                    }
                }

                catch
                {
                    // ignored
                }

                // Both flags are reset after the try, so failed navigations, whose errors are
                // swallowed above, still leave the list tappable.
                cell.IsDoingAction = false;
                _itemTapped = false;
            }
        }

        /// <summary>
        /// Opens another instance of this screen with a copy of the entity ids and the tapped
        /// document type. That copy has SummaryDetailMode and HideAddButton set, so the new screen
        /// is always in list mode, shows no search or add button, and loads documents of that type
        /// with status other than 100.
        /// </summary>
        private async Task SummaryTapped(DocumentSummaryCellModel cell)
        {
            if (cell.IsDoingAction) return;

            cell.IsDoingAction = true;
            _itemTapped = true;
            AnalyticsCore.SendEvent(AnalyticsScreenName, "SummaryTapped");

            try
            {
                // Reads Parameter without a null check; summary rows are only built for screens
                // that have an entity, so Parameter is set when this runs.
                DocumentMonitorItem item = new DocumentMonitorItem
                {
                    ResourceId = Parameter.ResourceId,
                    ProjectId = Parameter.ProjectId,
                    AccountId = Parameter.AccountId,
                    AccountName = Parameter.AccountName,
                    ContactId = Parameter.ContactId,
                    OpportunityId = Parameter.OpportunityId,
                    OpportunityDescription = Parameter.OpportunityDescription,
                    DocumentTypeID = cell.DocumentTypeID,
                    DocumentTypeDescription = cell.DocumentTypeDescription,
                    ItemCode = Parameter.ItemCode,
                    HideAddButton = true,
                    SummaryDetailMode = true
                };
                await _navigationService.NavigateTo<IDocumentListViewModel>(item);
            }

            catch
            {
                // ignored
            }

            cell.IsDoingAction = false;
            _itemTapped = false;
        }

        /// <summary>
        /// Payroll cards with attachments open the first attachment as a file; cards without any
        /// open the document's URL in the web viewer, titled with the subject. Attachment errors go
        /// to the shared handler.
        /// </summary>
        private async Task OpenPayrollSlipAsync(DocumentListCellModel cell)
        {
            if (cell != null)
            {
                // The first attachment is fetched twice: its metadata, then its bytes by document
                // id, attachment id and file name.
                if (cell.AttachmentCount > 0)
                {
                    AnalyticsCore.SendEvent(AnalyticsScreenName, "SalaryAttachmentTapped");
                    try
                    {
                        AttachmentListItem attachment = await _documentRepository.GetFirstAttachmentListItemAsync(cell.Id);
                        byte[] data = await _documentRepository.GetAttachmentAsync(attachment.DocumentId.Value, attachment.Id, attachment.AttachmentFileName);
                        FileHelper.LaunchFile(data, attachment.AttachmentFileName);
                    }
                    catch (Exception e)
                    {
                        await Utilities.HandleException(e);
                    }
                }
                else
                {
                    AnalyticsCore.SendEvent(AnalyticsScreenName, "SalaryDocumentTapped");
                    await _navigationService.NavigateTo<IWebViewerViewModel>(new WebViewerNavigationParameter(new Uri(_documentRepository.GetDocumentUrl(cell.Id)), cell.Subject));
                }
            }
        }

        /// <summary>
        /// Called by document cells through IDocumentListCellDelegate; shows the attachments flyout
        /// for the given document id instead of navigating away.
        /// </summary>
        public void AttachmentTapped(Guid id)
        {
            _navigationService.ShowFlyout<IDocumentAttachmentsViewModel>(id);
        }
    }
}
