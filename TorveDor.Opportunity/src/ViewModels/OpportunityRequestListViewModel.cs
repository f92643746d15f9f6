/*
 * Drives a screen that lists the requests belonging to one opportunity, taken from the Parameter
 * item. GetData fetches requests from the repository. It either replaces the list (first load,
 * refresh or search) or appends the next page, and each time it rebuilds RequestList as a new
 * collection. The search overlay's SearchStarted event stores a SearchParameter, and while that is
 * non-null both first-page and next-page loads use the search calls instead of the plain ones. A
 * "WorkflowRefresh" message only sets a flag, and the reload happens the next time the view
 * appears. Parameter must be assigned before OnInitialized runs, because that method and every
 * load read from it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Synergy.DataModels;
using TorveDor.Request.Controls.Cells.CellModels;
using TorveDor.Request.Helpers;
using TorveDor.Request.Models;
using TorveDor.Request.ViewModels;
using TorveDor.Opportunity.Models;
using TorveDor.Opportunity.Repositories;

using Xamarin.Forms;

namespace TorveDor.Opportunity.ViewModels
{
    public partial class OpportunityRequestListViewModel : BaseViewModel, IOpportunityRequestListViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly ICRMRequestRepository _requestRepository;

        /// <summary>
        /// Null means no search is active, so loads use the unfiltered repository calls; otherwise
        /// its SearchTerm filters both first and next pages.
        /// </summary>
        private SearchParameter _searchParameter;

        /// <summary>
        /// Set by the "WorkflowRefresh" message and consumed in OnViewIsAppearing, so the reload
        /// waits until the screen is visible again.
        /// </summary>
        private bool _needsRefresh;

        #region Properties

        private RoundButtonViewModel _addButton;
        public RoundButtonViewModel AddButton
        {
            get
            {
                return _addButton;
            }

            set
            {
                if (Equals(_addButton, value))
                {
                    return;
                }

                _addButton = value;
                OnPropertyChanged();
            }
        }

        private IconLabelButtonViewModel _searchButton;
        public IconLabelButtonViewModel SearchButton
        {
            get
            {
                return _searchButton;
            }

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
            get
            {
                return _searchOverlay;
            }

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

        private TitlebarViewModel _titlebar;
        public TitlebarViewModel Titlebar
        {
            get
            {
                return _titlebar;
            }

            set
            {
                if (Equals(_titlebar, value))
                {
                    return;
                }

                _titlebar = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<RequestListCellModel> _requestList;
        public ObservableCollection<RequestListCellModel> RequestList
        {
            get
            {
                return _requestList;
            }

            set
            {
                // Compares by reference through Equals, so GetData's new collection always passes
                // and raises a change notification, making the bound list pick up the rebuilt
                // cells.
                if (Equals(RequestList, value))
                {
                    return;
                }

                _requestList = value;
                OnPropertyChanged();
            }
        }

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get
            {
                return _isRefreshing;
            }

            set
            {
                if (_isRefreshing == value)
                {
                    return;
                }

                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        private bool _isRetrievingNextPage;
        public bool IsRetrievingNextPage
        {
            get
            {
                return _isRetrievingNextPage;
            }

            set
            {
                if (_isRetrievingNextPage == value)
                {
                    return;
                }

                _isRetrievingNextPage = value;
                OnPropertyChanged(nameof(IsRetrievingNextPage));
            }
        }

        private bool _isEndOfList;
        public bool IsEndOfList
        {
            get
            {
                return _isEndOfList;
            }

            set
            {
                if (_isEndOfList == value)
                {
                    return;
                }

                _isEndOfList = value;
                OnPropertyChanged(nameof(IsEndOfList));
            }
        }

        private OpportunityRequestsMonitorItem _parameter;
        public OpportunityRequestsMonitorItem Parameter
        {
            get
            {
                return _parameter;
            }

            set
            {
                if (Equals(_parameter, value))
                {
                    return;
                }

                _parameter = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Constructor
        public OpportunityRequestListViewModel(INavigationService navigationService, ICRMRequestRepository requestRepository)
        {
            _navigationService = navigationService;
            _requestRepository = requestRepository;
            RequestList = new ObservableCollection<RequestListCellModel>();
            // Must be set before the search overlay is built below, because the overlay
            // constructor receives this value.
            AnalyticsScreenName = "ActivitiesList";

            #region Command Registration
            NextPageCommand = new Command(HandleNextPageCommand);
            RefreshCommand = new Command(HandleRefreshCommand);
            SearchCommand = new Command(HandleSearchCommand);
            AddCommand = new Command(HandleAddCommand);
            #endregion

            #region View Registration

            AddButton = new RoundButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Plus), true, false)
            {
                Command = AddCommand
            };

            SearchButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Search), "", false, false, false, false, false)
            {
                Command = SearchCommand
            };

            SearchOverlay = new SearchOverlayViewModel(Translator.Translate("41584", "Search Activities"), false, AnalyticsScreenName, false);

            SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;

            // Hands the overlay the title bar's search button view, which is the same SearchButton
            // added to the title bar further down.
            SearchOverlay.SetSearchButton(SearchButton.View);

            // The subscription is keyed to this instance and removed in OnViewDestroyed; the
            // handler only raises a flag and does not reload immediately.
            MessagingCenter.Subscribe<BaseRequestViewModel>(this, "WorkflowRefresh", sender =>
            {
                _needsRefresh = true;
            });

            Titlebar = new TitlebarViewModel(Translator.Translate("17", "Requests"));
            Titlebar.AddRightButton(SearchButton);
            #endregion
        }
        #endregion

        #region Event Handlers
        protected override void OnInitialized()
        {
            base.OnInitialized();

            SearchOverlay?.SetAnalyticsScreenName(AnalyticsScreenName);
            // Dereferences Parameter without a null check, so navigation must supply it before
            // initialization.
            Titlebar?.SetSubTitle(Parameter.OpportunityDescription);

            // Passing false for refreshing shows the general loading state instead of the
            // pull-to-refresh indicator.
            GetData(false);
        }

        protected override void OnViewIsAppearing(object sender, EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);

            if (_needsRefresh)
            {
                GetData(true);
                // Cleared only after GetData is started; GetData is async void, so the flag resets
                // without waiting for the load to finish.
                _needsRefresh = false;
            }
        }

        public override void OnViewDestroyed()
        {
            base.OnViewDestroyed();
            // Without this, the messaging center would keep delivering "WorkflowRefresh" to a view
            // model whose view no longer exists.
            MessagingCenter.Unsubscribe<BaseRequestViewModel>(this, "WorkflowRefresh");
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            // Lets a user-cancelled load stop the repository's pending request.
            _requestRepository.Cancel();
        }

        public ICommand NextPageCommand { get; }
        private void HandleNextPageCommand()
        {
            // Stops scrolling from starting overlapping page loads, or from asking for more after
            // a short page marked the end.
            if (IsEndOfList || IsRetrievingNextPage)
            {
                return;
            }

            GetData(false, true);
        }

        public ICommand SearchCommand { get; }
        private void HandleSearchCommand()
        {
            SearchOverlay?.ShowHide();
        }
        
        private void HandleSearchOverlaySearchStarted(object sender, SearchParameter newSearchParameter)
        {
            // Only the case where both the old and new parameters are null counts as unchanged;
            // any non-null parameter, even one repeating the last term, triggers a reload.
            var searchEquals = _searchParameter == null && newSearchParameter == null;
            _searchParameter = newSearchParameter;

            if (!searchEquals)
            {
                GetData(true);
            }
        }


        public ICommand AddCommand
        {
            get
            {
                return _addCommand;
            }

            set
            {
                if (Equals(_addCommand, value))
                {
                    return;
                }

                _addCommand = value;
                OnPropertyChanged();
            }
        }

        private async void HandleAddCommand()
        {
            // Guards against double taps starting two navigations while the first is still
            // pending.
            if (IsLoading)
            {
                return;
            }

            IsLoading = true;
            // Prefills the new request with this opportunity and its account, each with a display
            // value, so the request type screen can show them without a lookup.
            var prefillData = new List<object>()
            {
                new RequestProperty<int?>()
                {
                    Name = "OpportunityID",
                    Value = Parameter.OpportunityId,
                    DataType = DataType.Int,
                    BrowserDisplayValue = Parameter.OpportunityDescription
                },
                new RequestProperty<Guid?>()
                {
                    Name = "AccountID",
                    Value = Parameter.AccountId,
                    DataType = DataType.Entity,
                    BrowserDisplayValue = Parameter.AccountName
                }
            };

            await _navigationService.NavigateTo<IRequestTypeListViewModel>(new RequestTypeListParameter()
            {
                Mode = RequestTypeListMode.Normal,
                PrefillData = prefillData,
                BackTo = this
            });

            // Reset only after the navigation await completes, so IsLoading covers the whole
            // navigation.
            IsLoading = false;
        }
        #endregion

        #region Refresh
        public ICommand RefreshCommand { get; }
        private void HandleRefreshCommand()
        {
            GetData(true);
        }
        #endregion

        #region Business functions
        /// <summary>
        /// Chooses between replacing and appending. With isNext true the current cells are kept and
        /// the next page is added. Otherwise the list is cleared after the fetch succeeds, so a
        /// failed fetch leaves the old cells on screen.
        /// </summary>
        private async void GetData(bool refreshing, bool isNext = false)
        {
            // Reset at the start so every load recomputes the end-of-list state from its own
            // result.
            IsEndOfList = false;

            if (refreshing)
            {
                IsRefreshing = true;
            }
            else if(!isNext)
            {
                IsLoading = true;
            }

            try
            {
                List<RequestListItem> result;

                if (isNext)
                {
                    Analytics.SendEvent(AnalyticsScreenName, "GetNextPage");

                    // Set before the await so HandleNextPageCommand rejects further page requests
                    // while this one is in flight.
                    IsRetrievingNextPage = true;

                    // The next-page calls take no page number, so they rely on paging state kept
                    // by the repository from the preceding first-page call.
                    result = _searchParameter != null ?
                                await _requestRepository.SearchNextOpportunityRequestsAsync(_searchParameter.SearchTerm, Parameter.OpportunityId) :
                                await _requestRepository.GetNextOpportunityRequestsAsync(Parameter.OpportunityId);

                    IsRetrievingNextPage = false;
                }
                else
                {
                    result = _searchParameter != null ?
                                await _requestRepository.SearchOpportunityRequestsAsync(_searchParameter.SearchTerm, Parameter.OpportunityId) :
                                await _requestRepository.GetOpportunityRequestsAsync(Parameter.OpportunityId);

                    // Runs only after the first-page fetch has returned, so the old list stays
                    // visible during the request.
                    RequestList.Clear();
                }

                // A null result leaves the list as it is (already cleared on the first-page path)
                // and leaves IsEndOfList false.
                if (result != null)
                {
                    // A page of fewer than 20 items marks the end. For example, 20 returned items
                    // allow another page, while 7 stop further NextPageCommand loads.
                    IsEndOfList = result.Count < 20;

                    // Starts from the current cells, which after Clear are none on a first-page
                    // load. For example, 20 existing cells plus a 7-item next page give 27 cells.
                    var list = new List<RequestListCellModel>(RequestList);
                    foreach (var item in result)
                    {          
                        // Each cell receives TappedAction, so taps on any row come back to this
                        // view model.
                        var cell = new RequestListCellModel(item, TappedAction);
                        list.Add(cell);
                    }

                    RequestList = new ObservableCollection<RequestListCellModel>(list);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are handed to the shared handler instead of propagating, since this
                // async void method has no caller awaiting it.
                await Utilities.HandleException(ex);
            }

            // The steps from here run after both success and a caught exception, so the loading,
            // paging, refreshing and overlay busy states are always cleared when a load ends this
            // way.
            CheckNoDataFound(RequestList.Count, "", _searchParameter != null);
            IsLoading = false;
            IsRetrievingNextPage = false;

            IsRefreshing = false;
            SearchOverlay?.SetBusy(false);
        }

        private ICommand _addCommand;

        private async void TappedAction(RequestListCellModel cell)
        {
            // _itemTapped blocks further taps from stacking navigations while one is still
            // awaited; a null cell is ignored.
            if (cell != null && !_itemTapped)
            {
                _itemTapped = true;

                Analytics.SendEvent(AnalyticsScreenName, "ItemTapped");
                await _navigationService.NavigateToEntity<Guid>("Request", cell.RequestId);
                // Cleared after the navigation await returns, so taps are accepted again once
                // control comes back from the entity screen.
                _itemTapped = false;
            }
        }
        #endregion
    }
}
