/*
 * Drives a screen that shows contacts as cell models, loading them a page at a time through a
 * single GetData routine that either replaces the list or appends to it. The constructor wires the
 * commands, the search overlay, the titlebar and a ContactsRefresh message subscription.
 * OnInitialized then works out whether the screen sits in a monitor tab and starts the first load.
 * GetData picks its source in a fixed order: an active search, then an opportunity ID, then an
 * account ID, otherwise recent contacts. Refresh, search, paging and refresh messages all lead
 * into GetData, while disappearing or cancelled loading cancels the repository.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using TorveDor.Account.Cells.CellModels;
using TorveDor.Account.Models;
using TorveDor.Account.Models.Contacts;
using TorveDor.Account.Repositories;
using Xamarin.Forms;

namespace TorveDor.Account.ViewModels
{
    /// <inheritdoc cref="BaseViewModel" />
    /// <summary>
    ///     The contact list view model that is used to display a list of contacts.
    /// </summary>
    public class ContactListViewModel : BaseViewModel, IContactListViewModel
    {
        private readonly IContactRepository _contactRepository;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Holds only the page most recently returned by the repository; ContactList is what
        /// accumulates pages across next-page loads.
        /// </summary>
        private List<ContactListItem> _data;
        /// <summary>
        /// Null while no search is active; when set, search takes precedence over the opportunity
        /// and account sources in both branches of GetData.
        /// </summary>
        private SearchParameter _searchParameter;
        private bool _isInMonitorTab;
        /// <summary>
        /// Computed once in OnInitialized from Parameter and the device idiom; it decides how the
        /// titlebar and search overlay are shown.
        /// </summary>
        private bool _loadingOverlayIsVisible;
        private RoundButtonViewModel _addButton;
        private IconLabelButtonViewModel _searchButton;
        private SearchOverlayViewModel _searchOverlay;
        private ContactsMonitorItem _parameter;
        private TitlebarViewModel _titlebar;
        private bool _isRetrievingNextPage;
        private bool _isRefreshing;
        private bool _isEndOfList;
        private bool _isAddButtonVisible;
        private ObservableCollection<ContactPersonCellModel> _contactList;
        private bool _sortingVisible = true;

        /// <inheritdoc />
        public ContactListViewModel(IContactRepository contactRepository, INavigationService navigationService)
        {
            // Set the parameters
            _contactRepository = contactRepository;
            _navigationService = navigationService;

            // Set the analytics
            AnalyticsScreenName = "ContactsList";

            // Initialize the contact list
            ContactList = new ObservableCollection<ContactPersonCellModel>();

            // Initialize the commands
            TapCommand = new Command<ContactPersonCellModel>(HandleTapCommand);
            NextPageCommand = new Command(HandleNextPageCommand);
            SearchCommand = new Command(HandleSearchCommand);
            RefreshCommand = new Command(HandleRefreshCommand);
            AddCommand = new Command(HandleAddCommand);

            // Initialize the search button
            SearchButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Search), "")
            {
                Command = SearchCommand
            };

            // Initialize the search overlay
            SearchOverlay = new SearchOverlayViewModel(Translator.Translate("40504", "Search Contacts"), true, AnalyticsScreenName);
            // Each search started from the overlay goes through HandleSearchOverlaySearchStarted,
            // which stores the parameter and decides whether to reload.
            SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;
            SearchOverlay.SetSearchButton(SearchButton.View);

            // Subscribe to contacts refresh message
            MessagingCenter.Subscribe<EditContactViewModel>(this, "ContactsRefresh", sender =>
            {
                // Reloads from the first page, clearing the list, whenever an EditContactViewModel
                // sends ContactsRefresh; OnViewDestroyed removes this subscription.
                GetData(true);
            });

            // Add the add button here if the operation is registered
            IsAddButtonVisible = IoC.Container.IsRegistered<IEditContactViewModel>();
            // The add button is only created when an edit-contact view model is registered in the
            // container; otherwise AddButton stays null. GetData may later set IsAddButtonVisible
            // to false again for opportunity contacts.
            if (IsAddButtonVisible)
            {
                AddButton = new RoundButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Plus))
                {
                    Command = AddCommand
                };
            }

            // Initilaize the titlebar
            Titlebar = new TitlebarViewModel(Translator.Translate("291", "Contacts"), false, true);
            // The same SearchButton instance is both the titlebar's right button and the button
            // handed to the overlay, and its command toggles the overlay.
            Titlebar.AddRightButton(SearchButton);
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // True only when every condition holds: a parameter dictionary exists, it lacks an
            // opportunity description, the device is not a phone, and an account ID is set. For
            // example, a tablet opened with an AccountId and no OpportunityDescription counts as
            // the monitor tab.
            _isInMonitorTab = Parameter != null && Parameter.Parameters != null &&
                             !Parameter.Parameters.ContainsKey(MonitorParameters.OpportunityDescription) &&
                             Device.Idiom != TargetIdiom.Phone && Parameter?.AccountId != null;
            // Passes true on phones or outside the monitor tab, and false only in the non-phone
            // monitor-tab case.
            Titlebar?.ShowHide(Device.Idiom == TargetIdiom.Phone || !_isInMonitorTab, true);
            SearchOverlay?.SetInMonitorTab(_isInMonitorTab);

            // The first load runs with refreshing false, so IsRefreshing stays false while it
            // runs.
            GetData();
        }

        /// <summary>
        /// Executed when the corresponding page is disappearing and Cancels the contactsListCall
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnViewIsDisappearing(object sender, EventArgs e)
        {
            base.OnViewIsDisappearing(sender, e);

            // Cancels any repository request still running, so a load started by GetData does not
            // carry on for a page that has left the screen.
            _contactRepository.Cancel();
        }

        public override void OnViewDestroyed()
        {
            base.OnViewDestroyed();

            // Matches the constructor's subscription, so messages stop reaching this instance once
            // its view is destroyed.
            MessagingCenter.Unsubscribe<EditContactViewModel>(this, "ContactsRefresh");
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();

            // Cancelling the loading indicator also cancels the underlying repository request.
            _contactRepository.Cancel();
        }

        #region Public Properties

        public bool LoadingOverlayIsVisible
        {
            get => _loadingOverlayIsVisible;
            set
            {
                // Every property here follows this guard, so PropertyChanged is raised only when
                // the stored value actually changes.
                if (_loadingOverlayIsVisible == value)
                    return;
                _loadingOverlayIsVisible = value;
                OnPropertyChanged();
            }
        }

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

        /// <summary>
        ///     Gets or sets the view model of the search overlay.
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

                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     Gets or sets the contact entity parameter.
        /// </summary>
        public ContactsMonitorItem Parameter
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

        /// <summary>
        ///     Gets or sets the titlebar.
        /// </summary>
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

        /// <summary>
        ///     Gets or sets whether or not a next page is being retrieved.
        /// </summary>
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

        /// <summary>
        ///     Gets or sets whether or not the page is being refreshed.
        /// </summary>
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

        /// <summary>
        ///     Gets or sets whether or not all the items are retrieved from the database.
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

                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     Gets or sets whether the add button is visible.
        /// </summary>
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

                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     Gets or sets whether the sorting container is visible.
        /// </summary>
        public bool SortingVisible
        {
            get => _sortingVisible;
            set
            {
                if (_sortingVisible == value)
                {
                    return;
                }

                _sortingVisible = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     Gets or sets the list containing contacts.
        /// </summary>
        public ObservableCollection<ContactPersonCellModel> ContactList
        {
            get => _contactList;
            set
            {
                if (Equals(_contactList, value))
                {
                    return;
                }

                _contactList = value;

                OnPropertyChanged();
            }
        }

        #endregion Public Properties
        #region Commands

        /// <summary>
        ///     The command to get the next page of data.
        /// </summary>
        public ICommand NextPageCommand { get; }

        /// <summary>
        ///     The command to navigate to the contact details page.
        /// </summary>
        public ICommand TapCommand { get; }

        /// <summary>
        ///     The command to do the search.
        /// </summary>
        public ICommand SearchCommand { get; }

        /// <summary>
        ///     The command to refresh the data.
        /// </summary>
        public ICommand RefreshCommand { get; }

        /// <summary>
        ///     The command to handle the add button.
        /// </summary>
        public ICommand AddCommand { get; }

        private async void HandleAddCommand()
        {
            // Ignores taps while something is loading, which prevents a second navigation to the
            // edit screen; IsLoading is cleared once NavigateTo completes.
            if (IsLoading)
                return;
            IsLoading = true;

            AnalyticsCore.SendEvent(AnalyticsScreenName, "AddTapped");

            // Stays null when there is no Parameter, so the edit screen opens without account
            // context. Otherwise the account is pre-filled and the sender is marked as Monitor.
            EditContactParameter param = null;
            if (Parameter != null)
            {
                param = new EditContactParameter
                {
                    AccountId = Parameter.AccountId,
                    AccountName = Parameter.AccountName,
                    AccountTypeDescription = Parameter.AccountTypeDescription,
                    Sender = EditContactParameter.SendingViewmModel.Monitor
                };
            }

            await _navigationService.NavigateTo(typeof(IEditContactViewModel), param);
            IsLoading = false;
        }

        /// <summary>
        ///     Displays the search overlay.
        /// </summary>
        private void HandleSearchCommand()
        {
            // Toggles the overlay rather than only showing it.
            SearchOverlay?.ShowHide();
        }

        /// <summary>
        ///     Searches the contact list with the given search string.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="newSearchParameter"></param>
        private void HandleSearchOverlaySearchStarted(object sender, SearchParameter newSearchParameter)
        {
            // True only when both the old and the new parameter are null. Starting, changing or
            // clearing an active search reloads; a null-to-null change does nothing. Example: null
            // then "Smith" reloads, "Smith" then null reloads, null then null skips.
            var oldValueIsNull = _searchParameter == null && newSearchParameter == null;
            _searchParameter = newSearchParameter;

            if (!oldValueIsNull)
            {
                GetData(true);
            }
        }

        /// <summary>
        ///     Navigates to the contact details
        /// </summary>
        private async void HandleTapCommand(ContactPersonCellModel cell)
        {
            if (cell == null)
                return;
            // The flag blocks repeated taps while a navigation is in progress. The empty catch
            // ensures a failed navigation still reaches the reset below, so later taps keep
            // working.
            if (_itemTapped)
                return;

            _itemTapped = true;

            AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");

            try
            {
                await _navigationService.NavigateToEntity("ContactPerson", cell.Id);
            }
            catch
            {
                // no-op
            }

            _itemTapped = false;
        }

        /// <summary>
        ///     Handle next page command and gets the next page of data
        /// </summary>
        private void HandleNextPageCommand()
        {
            // Paging stops once a short or failed page has set IsEndOfList; every GetData call
            // clears that flag again before loading.
            if (!IsEndOfList)
            {
                GetData(false, true);
            }
        }

        /// <summary>
        ///     Handle refresh command and refreshes the current page
        /// </summary>
        private void HandleRefreshCommand()
        {
            // A refresh always restarts from the first page of whichever source is active.
            GetData(true);
        }

        #endregion Commands

        #region Helper Methods

        /// <summary>
        ///     Gets (new) data
        /// </summary>
        private async void GetData(bool refreshing = false, bool isNext = false)
        {
            // IsEndOfList is cleared here so it is recomputed from this response; it stays false
            // if the repository returns null.
            IsRefreshing = refreshing;
            IsEndOfList = false;

            try
            {
                LoadingOverlayIsVisible = true;

                // Get the next page of data
                if (isNext)
                {
                    AnalyticsCore.SendEvent(AnalyticsScreenName, "GetNextPage");

                    IsRetrievingNextPage = true;
                                        
                    // The order for next pages is: active search, then account, then recent
                    // contacts.
                    if (_searchParameter != null)
                    {
                        _data = await _contactRepository.SearchNextContacts(_searchParameter.SearchTerm,
                            _searchParameter.Option == SearchOption.SearchMy, Parameter?.AccountId);
                    }
                    else if (Parameter?.AccountId != null)
                    {
                        // The cast succeeds because this branch is only reached when AccountId is
                        // not null.
                        _data = await _contactRepository.GetNextAccountContacts((Guid)Parameter.AccountId);
                    }
                    else
                    {
                        _data = await _contactRepository.GetNextRecentContacts();
                    }
                }
                else
                {
                    if (_searchParameter != null)
                    {
                        _data = await _contactRepository.SearchContacts(_searchParameter.SearchTerm,
                            _searchParameter.Option == SearchOption.SearchMy, Parameter?.AccountId);
                    }
                    else if (Parameter?.Parameters != null && Parameter.Parameters.ContainsKey(MonitorParameters.OpportunityID))
                    {
                        // The opportunity ID is cast to int. The description becomes null if its
                        // key is absent or if the stored value is not a string.
                        var opportunityID = Parameter.Parameters[MonitorParameters.OpportunityID];
                        var opportunityDescription = Parameter.Parameters.ContainsKey(MonitorParameters.OpportunityDescription)
                            ? Parameter.Parameters[MonitorParameters.OpportunityDescription] as string : null;
                        _data = await _contactRepository.GetOpportunityContactsAsync((int)opportunityID);
                        Titlebar?.SetSubTitle(opportunityDescription);
                        // Lists for an opportunity never show the add button, whatever the
                        // container registration decided.
                        IsAddButtonVisible = false;
                    }
                    else if (Parameter?.AccountId != null)
                    {
                        _data = await _contactRepository.GetAccountContacts((Guid)Parameter.AccountId);

                        Titlebar?.SetSubTitle(Parameter.AccountName);
                    }
                    else
                    {
                        _data = await _contactRepository.GetRecentContacts();
                    }

                    // The list is cleared only after the awaited call returns, so old rows stay
                    // visible until new data arrives; the next-page path never clears and only
                    // appends.
                    ContactList.Clear();
                }

                if (_data != null)
                {
                    // A page of fewer than 20 items marks the end. For example, 20 items leaves
                    // paging open and 7 items closes it.
                    IsEndOfList = _data.Count < 20;
                    foreach (var contact in _data)
                        ContactList.Add(new ContactPersonCellModel(contact));
                }
                // On failure this line is skipped; the flag is then cleared after the catch.
                IsRetrievingNextPage = false;
            }
            catch (Exception e)
            {
                // Any failure closes paging, so NextPageCommand stops requesting pages until the
                // next GetData call clears the flag.
                IsEndOfList = true;
                // The exception handler is awaited before the state below is reset.
                await Utilities.HandleException(e);
            }

            // Runs after both success and failure, using the total of all loaded rows; the result
            // counts as filtered whenever a search is active.
            CheckNoDataFound(ContactList.Count, isFiltered: _searchParameter != null);
            // Releases the overlay's busy state, which a search started from it would have set.
            SearchOverlay?.SetBusy(false);

            // All shared flags are reset whatever the outcome. This includes IsLoading, which
            // HandleAddCommand also uses as its guard, so a load finishing during an add
            // navigation clears that guard.
            IsLoading = false;
            IsRefreshing = false;
            IsRetrievingNextPage = false;
            LoadingOverlayIsVisible = false;
        }

        #endregion Helper Methods
    }
}
