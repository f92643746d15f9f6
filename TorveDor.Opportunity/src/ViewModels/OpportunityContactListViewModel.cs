/*
 * Shows the contacts linked to one opportunity as a list of cells, loaded from
 * IOpportunityContactRepository by the opportunity id held in Parameter. OnInitialized starts the
 * first load, while pull-to-refresh and a "ContactsRefresh" message from EditContactViewModel
 * reload the list. GetData is the one loader: it sets the IsLoading, IsRefreshing,
 * IsRetrievingNextPage and IsEndOfList flags the page binds to and fills ContactList in place.
 * Tapping a cell navigates to that contact person's entity, and OnLoadingCancelled cancels the
 * repository's pending call.
 */
using TorveDor.Opportunity.Cells.CellModels;
using TorveDor.Opportunity.Models;
using TorveDor.Opportunity.Repositories;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using TorveDor.Account.Cells.CellModels;
using TorveDor.Account.Models.Contacts;
using TorveDor.Account.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorveDor.Opportunity.ViewModels
{
    public class OpportunityContactListViewModel : BaseViewModel, IOpportunityContactListViewModel
    {
        private readonly IOpportunityContactRepository _contactRepository;
        private readonly INavigationService _navigationService;

        private bool reserveSpaceForTitleBar;
        private TitlebarViewModel titlebar;
        private OpportunityContactsMonitorItem contactParameter;
        private bool isRefreshing;
        private bool isRetrievingNextPage;
        private bool isEndOfList;
        private ObservableCollection<ContactPersonCellModel> contactList;

        /// <summary>
        /// Each setter in this class returns early when the value is unchanged, so bound views are
        /// notified only of real changes.
        /// </summary>
        public bool ReserveSpaceForTitleBar
        {
            get
            {
                return reserveSpaceForTitleBar;
            }
            set
            {
                if (reserveSpaceForTitleBar == value)
                {
                    return;
                }
                reserveSpaceForTitleBar = value;
                OnPropertyChanged();
            }
        }

        public TitlebarViewModel Titlebar
        {
            get
            {
                return titlebar;
            }
            set
            {
                if (Equals(titlebar, value))
                {
                    return;
                }
                titlebar = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Must be set before OnInitialized runs, because GetData reads Parameter.OpportunityId
        /// without a null check; a missing parameter ends in the general catch and an error message
        /// instead of a list.
        /// </summary>
        public OpportunityContactsMonitorItem Parameter
        {
            get
            {
                return contactParameter;
            }
            set
            {
                if (Equals(contactParameter, value))
                {
                    return;
                }
                contactParameter = value;
                OnPropertyChanged();
            }
        }

        public bool IsRefreshing
        {
            get
            {
                return isRefreshing;
            }
            set
            {
                if (isRefreshing == value)
                {
                    return;
                }
                isRefreshing = value;
                OnPropertyChanged();
            }
        }

        public bool IsRetrievingNextPage
        {
            get
            {
                return isRetrievingNextPage;
            }
            set
            {
                if (isRetrievingNextPage == value)
                {
                    return;
                }
                isRetrievingNextPage = value;
                OnPropertyChanged();
            }
        }

        public bool IsEndOfList
        {
            get
            {
                return isEndOfList;
            }
            set
            {
                if (isEndOfList == value)
                {
                    return;
                }
                isEndOfList = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// GetData clears and fills this one instance in place, so the bound view keeps the same
        /// collection for the life of the view model.
        /// </summary>
        public ObservableCollection<ContactPersonCellModel> ContactList
        {
            get
            {
                return contactList;
            }
            set
            {
                if (Equals(ContactList, value))
                {
                    return;
                }
                contactList = value;
                OnPropertyChanged();
            }
        }

        public OpportunityContactListViewModel(IOpportunityContactRepository contactRepository, INavigationService navigationService)
        {
            _contactRepository = contactRepository;
            _navigationService = navigationService;

            // Used as the screen name of the analytics events sent on taps and page fetches.
            AnalyticsScreenName = "ContactsList";

            ContactList = new ObservableCollection<ContactPersonCellModel>();

            TapCommand = new Command<ContactPersonCellModel>(HandleTapCommand);
            RefreshCommand = new Command(HandleRefreshCommand);
            // Any EditContactViewModel that sends "ContactsRefresh" makes this list reload through
            // the pull-to-refresh path, showing IsRefreshing rather than IsLoading.
            MessagingCenter.Subscribe<EditContactViewModel>(this, "ContactsRefresh", (sender) => { GetData(true, false); });
            // The subtitle starts empty and is filled with the opportunity description in
            // OnInitialized.
            Titlebar = new TitlebarViewModel(Translator.Translate("291", "Contacts"), "");
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            ReserveSpaceForTitleBar = true;

            // GetData is async void and is not awaited, so the subtitle below is set while the
            // first fetch is still running.
            GetData(false, false);

            Titlebar?.SetSubTitle(Parameter?.OpportunityDescription);
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();

            _contactRepository.Cancel();
        }

        public ICommand RefreshCommand { get; }

        public ICommand TapCommand { get; }

        private async void HandleTapCommand(ContactPersonCellModel cell)
        {
            // _itemTapped blocks a second tap from starting another navigation while the first is
            // still awaited; a null cell is ignored.
            if (cell != null && !_itemTapped)
            {
                _itemTapped = true;

                Analytics.SendEvent(AnalyticsScreenName, "ItemTapped");

                // Navigation errors are swallowed so the flag below is still reset; otherwise one
                // failure would leave later taps blocked.
                try
                {
                    await _navigationService.NavigateToEntity("ContactPerson", cell.Id);
                }
                catch
                {
                    // ignored
                }

                _itemTapped = false;
            }
        }

        private void HandleRefreshCommand()
        {
            GetData(true, false);
        }


        private async void GetData(bool refreshing, bool isNext)
        {
            // Cleared first so the end state of an earlier load does not hold; it is set again
            // from the size of the batch that comes back.
            IsEndOfList = false;

            try
            {
                // Only one indicator is used per call: pull-to-refresh shows IsRefreshing, a first
                // load shows IsLoading, and a next-page fetch shows IsRetrievingNextPage below.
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

                List<ContactListItem> data;
                if (isNext)
                {
                    Analytics.SendEvent(AnalyticsScreenName, "GetNextPage");

                    IsRetrievingNextPage = true;

                    data = await _contactRepository.GetNextOpportunityContactsAsync(Parameter.OpportunityId);
                }
                else
                {
                    data = await _contactRepository.GetOpportunityContactsAsync(Parameter.OpportunityId);
                    // Clearing after the await keeps the old rows visible until new data arrives;
                    // if the fetch throws, this line is skipped and the old rows stay.
                    ContactList.Clear();
                }

                if (data != null)
                {
                    // A batch under 20 is taken as the last page: 20 items leave IsEndOfList
                    // false, so more may be requested, while 13 items set it true.
                    IsEndOfList = data.Count < 20;

                    foreach (var contactItem in data)
                    {
                        var model = new ContactPersonCellModel(contactItem);
                        ContactList.Add(model);
                    }
                }

                IsRetrievingNextPage = false;
            }
            catch (CalvetroAuthenticationException authEx)
            {
                await Utilities.HandleAuthenticationException(authEx);
            }
            catch (Exception ex)
            {
                // After an error the list is marked as ended so no further page is asked for.
                IsEndOfList = true;
                await Utilities.ShowErrorMessage(ex.Message);
            }

            // Runs after success and after either caught failure, with whatever rows the list then
            // holds.
            CheckNoDataFound(ContactList.Count, "");

            // All three indicators are cleared whichever path was taken, including the next-page
            // flag that the try may not have reset.
            IsLoading = false;
            IsRefreshing = false;
            IsRetrievingNextPage = false;
        }
    }
}
