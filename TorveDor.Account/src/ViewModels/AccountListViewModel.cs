/*
 * Runs the account list screen. It builds the title bar, search overlay, add button and
 * involvement filter, then loads accounts from the repository into AccountList. The accounts come
 * from one of four sources: search results, the user's own accounts, a project's accounts or
 * recently viewed accounts. OnInitialized reads Parameter.ProjectId to decide whether the filter
 * exists, then starts the first load, so Parameter must be set before it runs. GetData serves the
 * first load, pull-to-refresh, "AccountsRefresh" messages, filter changes, searches and paging;
 * its two flags choose the busy indicator and whether a batch replaces or extends the list. The
 * search and filter state kept in fields picks the repository call, with an active search first,
 * then the "My" filter, then the project, then recently viewed.
 */
using System;
using CyveTix.App.Models;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using TorveDor.Account.Accounts;
using TorveDor.Account.Cells.CellModels;
using TorveDor.Account.Models;
using TorveDor.Account.Models.Accounts;
using TorveDor.Account.Repositories;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.App.Helpers;
using CyveTix.App.Controls.ViewModels;
using CyveTix.Synergy.Interfaces;
using CyveTix.Helpers;
using TorveDor.Account.Constants;
using TorveDor.Account.DataSources;
using Newtonsoft.Json;
using CyveTix.App.Constants;
using CyveTix.Models;

namespace TorveDor.Account.ViewModels
{
    public class AccountListViewModel : BaseViewModel, IAccountListViewModel
    {
        /// <summary>
        /// Read only in HandleAddCommand, for the CRMAllowTypeSelect setting and the server
        /// version.
        /// </summary>
        private readonly IApplicationInfo _applicationInfo;

        private readonly IAccountRepository _accountRepository;
        private readonly INavigationService _navigationService;
        private readonly IAccountSettingsDataSource _accountSettingsDataSource;

        /// <summary>
        /// Holds only the last batch returned by the repository; GetData appends each batch to
        /// AccountList, which holds everything shown.
        /// </summary>
        private List<AccountListItem> _data;

        private bool _initialized;

        #region Search

        /// <summary>
        /// Null while no search is active. It is set from the overlay's SearchStarted event, and
        /// while it is non-null it overrides both the filter and the project in GetData.
        /// </summary>
        private SearchParameter _searchParameter;

        #endregion Search

        #region Filter

        /// <summary>
        /// Built only when the screen is not opened for a project, so in project context it stays
        /// null and GetData's filter checks fall through to the project branch.
        /// </summary>
        private FilterData _filterData;
        /// <summary>
        /// Option keys of the involvement filter. RecentOption (0) loads recently viewed accounts
        /// and MyOption (1) loads the user's own accounts; these keys are what ApplyFilter persists
        /// as the selection.
        /// </summary>
        private const string InvolvementFilter = "Involvement";
        private const int MyOption = 1;
        private const int RecentOption = 0;

        #endregion Filter

        /// <summary>
        /// Creates commands and child view models but loads nothing; loading waits for
        /// OnInitialized.
        /// </summary>
        public AccountListViewModel(IAccountRepository accountRepository, INavigationService navigationService, IAccountSettingsDataSource accountSettingsDataSource, IApplicationInfo applicationInfo)
        {
            _applicationInfo = applicationInfo;

            _accountRepository = accountRepository;
            _navigationService = navigationService;
            _accountSettingsDataSource = accountSettingsDataSource;

            AnalyticsScreenName = "AccountList";

            AccountList = new ObservableCollection<AccountListCellModel>();

            TapCommand = new Command<AccountListCellModel>(HandleTapCommand);
            NextPageCommand = new Command(HandleNextPageCommand);
            SearchCommand = new Command(HandleSearchCommand);
            RefreshCommand = new Command(HandleRefreshCommand);
            AddCommand = new Command(HandleAddCommand);

            SearchButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Search), "", border: false)
            {
                Command = SearchCommand
            };
            SearchOverlay = new SearchOverlayViewModel(Translator.Translate("41545", "Search Accounts"), true, AnalyticsScreenName);
            SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;
            SearchOverlay.SetSearchButton((View)SearchButton.View);

            AddButton = new RoundButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Plus), true, false, -1)
            {
                Command = AddCommand
            };
            Titlebar = new TitlebarViewModel(Translator.Translate("9", "Accounts"), false, true);
            Titlebar.AddRightButton(SearchButton);

            // Both subscriptions call GetData(true), so an "AccountsRefresh" message from any
            // BaseViewModel or from the account editor reloads the list from its first batch under
            // the refresh indicator.
            MessagingCenter.Subscribe<BaseViewModel>(this, "AccountsRefresh", sender =>
            {
                GetData(true);
            });

            MessagingCenter.Subscribe<EditAccountViewModel>(this, "AccountsRefresh", sender =>
            {
                GetData(true);
            });

            // Visible by default; OnInitialized hides it again in project context.
            Filter = new FilterControlViewModel(_navigationService) { IsVisible = true };
            
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            
            
            // The saved selection from an earlier session. If it is null or lacks the involvement
            // key, the filter below starts at option 0, recently viewed.
            FilterSettings settings = _accountSettingsDataSource.AccountListFilterOption;

            // A non-empty ProjectId means the list shows that project's accounts, so the
            // involvement filter is hidden and never initialised.
            if (Parameter != null && !String.IsNullOrEmpty(Parameter.ProjectId))
            {
                Filter.IsVisible = false;
            }
            else
            {
                _filterData = new FilterData();
                _filterData.HasSummary = false;
                _filterData.HasSorting = false;


                _filterData.Filters.Add(new Filter()
                {
                    Identifier = InvolvementFilter,
                    Caption = Translator.Translate("237", InvolvementFilter),
                    SelectedOption = settings != null && settings.SelectedFilters.ContainsKey(InvolvementFilter) ? settings.SelectedFilters[InvolvementFilter] : 0,
                    Icon = SvgIconLoader.GetStream(CoreIcons.Role),
                    Options = new Dictionary<int, string>() {{RecentOption, Translator.Translate("37590", "Recently Viewed")}, {MyOption, Translator.Translate("214", "My")}}
                });
                
                Filter.IsVisible = true;
                // ApplyFilter is passed as the callback, so every change made in the filter
                // control is persisted and triggers a reload.
                Filter.Init(_filterData, ApplyFilter);
            }

            _initialized = true;

            // ReserveSpaceForTitleBar is false only on a non-phone device in project context. For
            // example, a tablet given a ProjectId hides the title bar, while a phone always keeps
            // it.
            var isProjectContext = Parameter?.ProjectId != null && Device.Idiom != TargetIdiom.Phone;

            ReserveSpaceForTitleBar = Device.Idiom == TargetIdiom.Phone || !isProjectContext;

            Titlebar?.ShowHide(ReserveSpaceForTitleBar);
            
            // The first load passes neither flag, so it raises IsLoading and replaces the list.
            GetData();
        }

        protected override void OnViewIsDisappearing(object sender, EventArgs e)
        {
            base.OnViewIsDisappearing(sender, e);
            // Cancels pending repository work when the view disappears; the same call is made when
            // loading is cancelled below.
            _accountRepository.Cancel();
        }

        public override void OnViewDestroyed()
        {
            base.OnViewDestroyed();
            MessagingCenter.Unsubscribe<EditAccountViewModel>(this, "AccountsRefresh");
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            _accountRepository.Cancel();
        }

        #region Bindables

        private FilterControlViewModel _filter;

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
                OnPropertyChanged();
            }
        }

        private RoundButtonViewModel _addButton;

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
                OnPropertyChanged();
            }
        }

        private TitlebarViewModel _titlebar;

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
                OnPropertyChanged();
            }
        }

        private bool _isRetrievingNextPage;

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
                OnPropertyChanged();
            }
        }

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

        private bool _isRefreshing;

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
                OnPropertyChanged();
            }
        }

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
        
        private AccountCardInfoMonitorItem _parameter;

        /// <summary>
        /// Supplied by navigation; only ProjectId is read here, both in OnInitialized and on every
        /// load.
        /// </summary>
        public AccountCardInfoMonitorItem Parameter
        {
            get => _parameter;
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

        private ObservableCollection<AccountListCellModel> _accountList;

        /// <summary>
        /// Kept as one instance: GetData clears and refills it rather than replacing it, so the
        /// binding stays attached.
        /// </summary>
        public ObservableCollection<AccountListCellModel> AccountList
        {
            get => _accountList;
            set
            {
                if (Equals(_accountList, value))
                {
                    return;
                }

                _accountList = value;
                OnPropertyChanged();
            }
        }

        #endregion Bindables

        #region Commands

        public ICommand AddCommand { get; }

        /// <summary>
        /// When the CRMAllowTypeSelect setting exists and is true, the user must first pick an
        /// account type, or sees an error if the server version is not accepted; that path returns
        /// before the IsLoading guard. Otherwise the editor opens directly in new mode with this
        /// screen as BackTo. IsLoading is set while the navigation is awaited, so a second tap in
        /// the meantime is ignored.
        /// </summary>
        private async void HandleAddCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "AddTapped");

            if(_applicationInfo.SynergySettings.Contains("CRMAllowTypeSelect") && _applicationInfo.SynergySettings["CRMAllowTypeSelect"].Value != null && (bool)_applicationInfo.SynergySettings["CRMAllowTypeSelect"].Value == true)
            {
                // The type list is allowed for versions from 263.2 upward or from 262.4 up to, but
                // not including, 263.0. For example, 262.9 and 263.5 navigate, while 263.1 and
                // 262.3 show the message.
                if (_applicationInfo.ServerInfo.ServerVersion >= 263.2 || (_applicationInfo.ServerInfo.ServerVersion >= 262.4 && _applicationInfo.ServerInfo.ServerVersion < 263.0))
                {
                    await _navigationService.NavigateTo<IAccountTypeListViewModel>(new AccountTypeParameter { BackTo = this });
                }
                else
                {
                    await Utilities.ShowMessage(Translator.Translate("4467", "Error"), Translator.TranslateToDo("In the App we can only create or maintain Accounts with the type 'Not Validated'."));
                }
                return;
            }

            if (IsLoading)
            {
                return;
            }

            IsLoading = true;

            await _navigationService.NavigateTo(typeof(IEditAccountViewModel), new AccountParameter
            {
                IsNewMode = true,
                BackTo = this
            });

            IsLoading = false;
        }

        public ICommand NextPageCommand { get; }

        public ICommand TapCommand { get; }

        public ICommand SearchCommand { get; }

        #endregion Commands

        /// <summary>
        /// Saves every filter's selected option under its identifier, then reloads from the first
        /// batch and refreshes the filter header. Identifiers must be unique, because
        /// Dictionary.Add throws on a repeated key.
        /// </summary>
        private void ApplyFilter(FilterData filter)
        {
            _filterData = filter;
            FilterSettings settings = new FilterSettings();
            settings.SelectedFilters = new Dictionary<string, int>();
            foreach (var filt in filter.Filters)
            {
                settings.SelectedFilters.Add(filt.Identifier, filt.SelectedOption);
            }

            _accountSettingsDataSource.AccountListFilterOption = settings;
            // Called without flags, so the list is cleared and reloaded under IsLoading rather
            // than the refresh indicator.
            GetData();
            Filter?.UpdateHeader(filter);
        }

        /// <summary>
        /// After asking the overlay to show or hide, keeps the filter visible only while the
        /// overlay is not, so the two are never shown together.
        /// </summary>
        private void HandleSearchCommand()
        {
            SearchOverlay?.ShowHide(false);

            if (SearchOverlay != null && SearchOverlay.Visible)
            {
                Filter.IsVisible = false;
            }
            else
            {
                Filter.IsVisible = true;
            }
        }

        /// <summary>
        /// refreshData is true only when no search was active and none is being started, that is,
        /// when clearing an already empty search; nothing is reloaded then. Starting, changing or
        /// clearing a search reloads through GetData(true).
        /// </summary>
        private void HandleSearchOverlaySearchStarted(object sender, SearchParameter newSearchParameter)
        {
            var refreshData = _searchParameter == null && newSearchParameter == null;

            _searchParameter = newSearchParameter;

            if (_searchParameter != null)
            {
                Filter.IsVisible = false;
            }
            else
            {
                Filter.IsVisible = true;
            }

            if (!refreshData)
            {
                GetData(true);
            }
        }

        /// <summary>
        /// _itemTapped blocks a second navigation while the first is still awaited. Navigation
        /// exceptions are swallowed, so the flag is also reset after a failed navigation.
        /// </summary>
        private async void HandleTapCommand(AccountListCellModel cell)
        {
            if (cell != null && !_itemTapped)
            {
                _itemTapped = true;
                AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");

                try
                {
                    await _navigationService.NavigateToEntity("Account", cell.Id);
                }
                catch
                {
                    //Do nothing
                }

                _itemTapped = false;
            }
        }

        private void HandleNextPageCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "GetNextPage");
            // Once a short batch has set IsEndOfList, further next-page requests are ignored until
            // a reload resets it.
            if (!IsEndOfList)
            {
                GetData(false, isNext: true);
            }
        }

        public ICommand RefreshCommand { get; }

        private bool _reserveSpaceForTitleBar;

        /// <summary>
        /// Set only in OnInitialized and also pushed to the title bar there.
        /// </summary>
        public bool ReserveSpaceForTitleBar
        {
            get => _reserveSpaceForTitleBar;
            private set
            {
                if (_reserveSpaceForTitleBar == value)
                {
                    return;
                }

                _reserveSpaceForTitleBar = value;
                OnPropertyChanged();
            }
        }

        private void HandleRefreshCommand()
        {
            GetData(true);
        }

        /// <summary>
        /// Loads one batch into AccountList. refreshing raises IsRefreshing, a plain load raises
        /// IsLoading and isNext raises IsRetrievingNextPage; all three are cleared at the end, even
        /// after an exception. Only non-paging loads clear the list, and they do so after the
        /// request returns, so the old rows stay visible until the new batch arrives.
        /// </summary>
        private async void GetData(bool refreshing = false, bool isNext = false)
        {
            // Reset first so paging is possible again after a reload; the batch size below sets it
            // again.
            IsEndOfList = false;

            try
            {
                if (refreshing)
                {
                    IsRefreshing = true;
                }
                else
                {
                    if (!isNext)
                    {
                        IsLoading = true;
                    }
                }

                if (isNext)
                {
                    AnalyticsCore.SendEvent(AnalyticsScreenName, "GetNextPage");
                    IsRetrievingNextPage = true;

                    // The next page uses the same source order as the first-page branch below:
                    // search, then the "My" filter, then the project, then recently viewed.
                    // Keeping the two orders matched stops a later page from coming from a
                    // different source than the first.
                    if (_searchParameter != null)
                    {
                        _data = await _accountRepository.SearchNextAccounts(_searchParameter.SearchTerm, _searchParameter.Option == SearchOption.SearchMy);
                    }
                    else if (_filterData != null && _filterData.Filters.FirstOrDefault(f => f.Identifier.Equals(InvolvementFilter))?.SelectedOption == MyOption)
                    {
                        // No page number is passed, so the position of the next batch is kept by
                        // the repository between the first call and this one.
                        _data = await _accountRepository.SearchNextAccounts("", true, true);
                    }
                    else if (Parameter != null && !String.IsNullOrEmpty(Parameter.ProjectId))
                    {
                        _data = await _accountRepository.GetProjectAccounts(Parameter.ProjectId, true);
                    }
                    else
                    {
                        _data = await _accountRepository.GetNextRecentAccounts();
                    }

                    // Not reached if the request throws; the flag is then cleared after the
                    // catch.
                    IsRetrievingNextPage = false;
                }
                else
                {
                    // A non-paging load asks the repository for a first batch from the chosen
                    // source.
                    if (_searchParameter != null)
                    {
                        _data = await _accountRepository.SearchAccounts(_searchParameter.SearchTerm, _searchParameter.Option == SearchOption.SearchMy);
                    }
                    else
                    {
                        if (_filterData != null && _filterData.Filters.Count > 0
                            && _filterData.Filters.FirstOrDefault(f => f.Identifier.Equals(InvolvementFilter)
                                                                       ).SelectedOption == MyOption)
                        {
                            _data = await _accountRepository.SearchAccounts("", true, true);
                        }
                        else if (Parameter != null && !String.IsNullOrEmpty(Parameter.ProjectId))
                        {
                            // Project context hides the filter, the add button and the search
                            // button on every first-page load, not only in OnInitialized.
                            Filter.IsVisible = false;
                            AddButton.IsVisible = false;
                            SearchButton.SetVisible(false);

                            _data = await _accountRepository.GetProjectAccounts(Parameter.ProjectId, false);
                            Titlebar?.SetSubTitle(Parameter.ProjectId);
                        }
                        else
                        {
                            _data = await _accountRepository.GetRecentAccounts();
                        }
                    }

                    // Reached only after a successful request; if the request throws, this is
                    // skipped and the previous rows stay.
                    AccountList.Clear();
                }

                if (_data != null)
                {
                    // A batch of fewer than 20 items marks the end. For example, 20 rows keep
                    // paging open, while 12 rows set IsEndOfList so NextPageCommand does nothing.
                    // A null result leaves the flag false, as reset above.
                    IsEndOfList = _data.Count < 20;

                    foreach (var item in _data)
                    {
                        AccountList.Add(new AccountListCellModel(item));
                    }
                }


            }
            catch (Exception ex)
            {
                // A failed request also stops paging, so reaching the bottom of the list does not
                // retry it.
                IsEndOfList = true;
                await Utilities.HandleException(ex);
            }

            // Counts the whole list rather than the last batch, and tells CheckNoDataFound whether
            // a search is active.
            CheckNoDataFound(AccountList.Count, "", _searchParameter != null);


            IsLoading = false;
            IsRefreshing = false;
            IsRetrievingNextPage = false;

            // Clears the overlay's busy state after every load, whether or not it was started by a
            // search.
            SearchOverlay?.SetBusy(false);
        }
    }
}
