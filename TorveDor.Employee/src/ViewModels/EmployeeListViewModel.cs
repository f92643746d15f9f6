/*
 * Drives a searchable, paged employee list. The constructor wires the commands, a search button
 * that is shared by the title bar and the search overlay, and the overlay's search event. Every
 * load goes through GetData. It picks the repository call from two inputs, whether a search
 * parameter is held and whether the next page is wanted, and then either replaces the cells or
 * appends to them. Initialization starts the first load, and leaving the view or cancelling
 * loading cancels the repository. Tapping a cell either reports it through EntityHandled and goes
 * back, or opens the employee.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using TorveDor.Employee.Controls;
using TorveDor.Employee.Controls.CellModels;
using TorveDor.Employee.Helpers;
using TorveDor.Employee.Models;
using TorveDor.Employee.Repositories;
using TorveDor.Employee.ViewModels;
using Xamarin.Forms;

namespace TorveDor.Employee.ViewModels
{
    public class EmployeeListViewModel : BaseViewModel, IEmployeeListViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IEmployeeRepository _employeeRepository;
        /// <summary>
        /// Current search; null means the recent-employees list is shown. Only the overlay's
        /// SearchStarted handler replaces it, and GetData reads it to choose between the search
        /// calls and the recent calls.
        /// </summary>
        private SearchParameter _searchParameter;
        
        private IconLabelButtonViewModel _searchButton;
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
                OnPropertyChanged();
            }
        }
        
        private SearchOverlayViewModel _searchOverlay;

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
                OnPropertyChanged();
            }
        }

        private TitlebarViewModel _titleBar;

        public TitlebarViewModel Titlebar
        {
            get => _titleBar;
            set
            {
                if (Equals(_titleBar, value))
                {
                    return;
                }
                _titleBar = value;
                OnPropertyChanged();
            }
        }

        private bool _refreshing;

        public bool IsRefreshing
        {
            get => _refreshing;
            set
            {
                if (_refreshing == value)
                {
                    return;
                }
                _refreshing = value;
                OnPropertyChanged();
            }
        }

        private bool _retrievingNextPage;

        public bool IsRetrievingNextPage
        {
            get => _retrievingNextPage;
            set
            {
                if (_retrievingNextPage == value)
                {
                    return;
                }
                _retrievingNextPage = value;
                OnPropertyChanged();
            }
        }



        /// <summary>
        /// Bound list of cells. GetData clears it for a first load or refresh and appends to it for
        /// a next page, so the same collection instance stays bound to the view.
        /// </summary>
        private ObservableCollection<EmployeeListCellModel> _employeeList;
        public ObservableCollection<EmployeeListCellModel> EmployeeList
        {
            get => _employeeList;
            set
            {
                if (Equals(_employeeList, value))
                {
                    return;
                }
                _employeeList = value;
                OnPropertyChanged();
            }
        }

        public EmployeeListViewModel(INavigationService navigationService, IEmployeeRepository employeeRepository)
        {
            _navigationService = navigationService;
            _employeeRepository = employeeRepository;
            EmployeeList = new ObservableCollection<EmployeeListCellModel>();
            AnalyticsScreenName = "EmployeeList";

            TapCommand = new Command<EmployeeListCellModel>(HandleTapCommand);
            NextPageCommand = new Command(HandleNextPageCommand);
            RefreshCommand = new Command(HandleRefreshCommand);
            SearchCommand = new Command(HandleSearchCommand);
            // The same button object is placed in the title bar and handed to the overlay through
            // its View. Its Command opens the overlay through HandleSearchCommand.
            SearchButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Search), "", false, false, false, false, false) { Command = SearchCommand };
            SearchOverlay = new SearchOverlayViewModel(Translator.Translate("41586", "Search Employees"), false, AnalyticsScreenName, false);
            // Overlay searches reload the list through this handler, which stores the new
            // parameter before loading.
            SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;
            SearchOverlay.SetSearchButton(SearchButton.View);

            Titlebar = new TitlebarViewModel(Translator.Translate("8557", "Employees"), false, true);
            Titlebar.AddRightButton(SearchButton);
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // The overlay gets the page from the base class before the first, non-refresh load
            // sets IsLoading.
            SearchOverlay.Page = _page;
            GetData(false, false);
        }

        protected override void OnViewIsDisappearing(object sender, EventArgs e)
        {
            base.OnViewIsDisappearing(sender, e);
            // Asks the repository to cancel pending work once the view is leaving, as
            // OnLoadingCancelled does when the user cancels loading.
            _employeeRepository.Cancel();
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            _employeeRepository.Cancel();
        }

        /// <summary>
        /// Set when a batch has fewer than 20 items or a load throws. HandleNextPageCommand returns
        /// early while it is true, and GetData clears it at the start of every load.
        /// </summary>
        private bool _isEndOfList;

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
                OnPropertyChanged();
            }
        }

        public ICommand TapCommand { get; }
        public ICommand NextPageCommand { get; }
        public ICommand SearchCommand { get; }

        private void HandleSearchCommand()
        {
            if (SearchOverlay != null)
            {
                // Focus is requested only if the overlay is visible after ShowHide, so a hidden
                // overlay never takes the keyboard.
                SearchOverlay.ShowHide(false);
                if (SearchOverlay.Visible)
                {
                    SearchOverlay.SetFocus();
                }
            }
        }
        private void HandleSearchOverlaySearchStarted(object sender, SearchParameter newSearchParameter)
        {
            // A reset is a clear with no search active before: an old null and a new null leave
            // nothing to reload. An old term followed by null reloads the recent list, and any new
            // term reloads as a refresh with search results.
            var searchReset = _searchParameter == null && newSearchParameter == null;
            _searchParameter = newSearchParameter;
            if (!searchReset)
            {
                GetData(true, false);
            }
        }

        private void HandleNextPageCommand()
        {
            // Stops requests past the last batch. An end reached through a failed load also blocks
            // paging until a refresh or search runs GetData again.
            if (IsEndOfList)
            {
                return;
            }
            GetData(false, true);
        }

        private async void HandleTapCommand(EmployeeListCellModel cell)
        {
            if (cell == null)
            {
                return;
            }

            // Ignores taps while a previous tap is still being handled, so a double tap does not
            // navigate twice.
            if (_itemTapped)
            {
                return;
            }

            _itemTapped = true;
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");
            try
            {
                if (EntityHandled != null)
                {
                    // When there is a subscriber, the tapped employee is returned as an ERPObject
                    // attachment with its Id as text. The page then goes back instead of opening
                    // the employee.
                    EntityHandled(this, new EntityResult() { Type = CyveTix.App.Models.Chat.ChatAttachmentType.ERPObject, Identifier = cell.Id.ToString() });
                    await _navigationService.GoBack();
                }
                else
                {
                    await _navigationService.NavigateToEntity("Resource", cell.Id);
                }
            }
            catch
            {
            }

            // The catch above swallows every exception from the event and the navigation, so this
            // line also runs after a failed navigation and lets the next tap through.
            _itemTapped = false;
        }
        public event EventHandler<EntityResult> EntityHandled;
        public ICommand RefreshCommand { get; }

        private void HandleRefreshCommand()
        {
            GetData(true, false);
        }


        /// <summary>
        /// Loads one batch. refreshing shows the pull-to-refresh indicator, isNext shows
        /// IsRetrievingNextPage and appends, and a call with neither sets IsLoading. For example, a
        /// refresh with a held search calls SearchEmployees, clears the list and adds the results,
        /// while a next page without a search calls GetNextRecentEmployees and appends.
        /// </summary>
        private async void GetData(bool refreshing, bool isNext)
        {
            IsEndOfList = false;
            try
            {
                if (refreshing)
                {
                    IsRefreshing = true;
                }
                else if (!isNext)
                {
                    IsLoading = true;
                }

                List<EmployeeListItem> employees = null;
                if (isNext)
                {
                    IsRetrievingNextPage = true;
                    if (_searchParameter != null)
                    {
                        employees = await _employeeRepository.SearchNextEmployees(_searchParameter.SearchTerm);
                    }
                    else
                    {
                        employees = await _employeeRepository.GetNextRecentEmployees();
                    }
                    IsRetrievingNextPage = false;
                }
                else
                {
                    if (_searchParameter != null)
                    {
                        employees = await _employeeRepository.SearchEmployees(_searchParameter.SearchTerm);
                    }
                    else
                    {
                        employees = await _employeeRepository.GetRecentEmployees();
                    }
                    // The list is cleared only after the new batch has arrived, so the old rows
                    // stay visible while the request is pending.
                    EmployeeList.Clear();
                }
                if (employees != null)
                {
                    // A batch of fewer than 20 items, such as 12, marks the end of the list, while
                    // exactly 20 leaves paging open. A null result leaves IsEndOfList false.
                    IsEndOfList = employees.Count < 20;
                    foreach (var employee in employees)
                    {
                        EmployeeList.Add(new EmployeeListCellModel(employee));
                    }
                }
                
            }
            catch (CalvetroAuthenticationException ex)
            {
                // A failed load ends paging, so scrolling does not keep requesting pages after an
                // error.
                IsEndOfList = true;
                await Utilities.HandleAuthenticationException(ex);
            }
            catch (Exception ex)
            {
                IsEndOfList = true;
                await Utilities.HandleException(ex);
            }

            // Runs after both success and failure. It reports the cell count, passes whether a
            // search is active, and then clears every busy flag, including the overlay's.
            CheckNoDataFound(EmployeeList.Count, "", _searchParameter != null);
            SearchOverlay?.SetBusy(false);
            IsLoading = false;
            IsRefreshing = false;
            IsRetrievingNextPage = false;
        }
      
        public void SelectEntity(INavigationService navigationService)
        {
        }
    }
}
