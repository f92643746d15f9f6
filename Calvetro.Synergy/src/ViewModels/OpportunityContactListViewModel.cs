/*
 * Shows the contacts linked to one opportunity as a bindable list that supports pull-to-refresh,
 * paging and opening a contact on tap. The constructor wires up the commands, the title bar and a
 * message subscription, and OnInitialized then loads the first page for the opportunity in
 * Parameter. GetData is the one loader behind the initial load, manual refresh and the refresh
 * message. It switches the busy flags, fills ContactList from the repository and sets IsEndOfList
 * from the size of the page returned. Cancelling loading forwards the cancel to the repository.
 */
namespace Calvetro.Synergy.ViewModels
{
    using CyveTix.App.Controls.ViewModels;
    using CyveTix.App.Helpers;
    using CyveTix.App.ViewModels.BaseClasses;
    using CyveTix.Exceptions;
    using TorveDor.Account.Cells.CellModels;
    using TorveDor.Account.ViewModels;
    using Calvetro.Synergy.Repositories;
    using System;
    using System.Collections.ObjectModel;
    using Xamarin.Forms;

    public class OpportunityContactListViewModel : BaseViewModel, IOpportunityContactListViewModel
    {
        #region ReserveSpaceForTitleBar

        private bool reserveSpaceForTitleBar;

        public bool ReserveSpaceForTitleBar
        {
            get
            {
                return this.reserveSpaceForTitleBar;
            }

            set
            {
                // Equal values return early, so bindings are only notified on a real change; the
                // other properties follow the same pattern.
                if (this.reserveSpaceForTitleBar == value)
                {
                    return;
                }

                this.reserveSpaceForTitleBar = value;
                this.OnPropertyChanged();
            }
        }

        #endregion ReserveSpaceForTitleBar

        #region Titlebar

        private TitlebarViewModel titlebar;

        public TitlebarViewModel Titlebar
        {
            get
            {
                return this.titlebar;
            }

            set
            {
                if (Equals(this.titlebar, value))
                {
                    return;
                }

                this.titlebar = value;
                this.OnPropertyChanged();
            }
        }

        #endregion Titlebar

        #region Parameter

        /// <summary>
        /// Must be set before OnInitialized runs, because GetData reads Parameter.OpportunityId
        /// without a null check. A null Parameter throws inside GetData's try block and ends in the
        /// general catch.
        /// </summary>
        private Models.OpportunityContactsMonitorItem parameter;

        public Models.OpportunityContactsMonitorItem Parameter
        {
            get
            {
                return this.parameter;
            }

            set
            {
                if (Equals(this.parameter, value))
                {
                    return;
                }

                this.parameter = value;
                this.OnPropertyChanged();
            }
        }

        #endregion Parameter

        #region IsRefreshing

        private bool isRefreshing;

        public bool IsRefreshing
        {
            get
            {
                return this.isRefreshing;
            }

            set
            {
                if (this.isRefreshing == value)
                {
                    return;
                }

                this.isRefreshing = value;
                this.OnPropertyChanged();
            }
        }

        #endregion IsRefreshing

        #region IsRetrievingNextPage

        private bool isRetrievingNextPage;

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

        #endregion IsRetrievingNextPage

        #region IsEndOfList

        private bool isEndOfList;

        public bool IsEndOfList
        {
            get
            {
                return this.isEndOfList;
            }

            set
            {
                if (this.isEndOfList == value)
                {
                    return;
                }

                this.isEndOfList = value;
                this.OnPropertyChanged();
            }
        }

        #endregion IsEndOfList

        #region ContactList

        private ObservableCollection<ContactPersonCellModel> contactList;

        public ObservableCollection<ContactPersonCellModel> ContactList
        {
            get
            {
                return this.contactList;
            }

            set
            {
                if (Equals(this.ContactList, value))
                {
                    return;
                }

                this.contactList = value;
                this.OnPropertyChanged();
            }
        }
        #endregion

        private readonly ISynergyContactRepository _contactRepository;
        private readonly INavigationService _navigationService;

        public OpportunityContactListViewModel(ISynergyContactRepository contactRepository, INavigationService navigationService)
        {
            _contactRepository = contactRepository;
            _navigationService = navigationService;
            AnalyticsScreenName = "ContactsList";

            ContactList = new ObservableCollection<ContactPersonCellModel>();

            TapCommand = new Command<ContactPersonCellModel>(HandleTapCommand);

            RefreshCommand = new Command(HandleRefreshCommand);

            // When an EditContactViewModel sends "ContactsRefresh", the list is reloaded with the
            // refresh spinner; the null source argument accepts any sender of that type.
            MessagingCenter.Subscribe<EditContactViewModel>(this, "ContactsRefresh", sender =>
            {
                GetData(true);
            }, null);

            // Only the title is set here; the subtitle waits until OnInitialized, when Parameter
            // is available.
            Titlebar = new TitlebarViewModel(Translator.Translate("291", "Contacts"), true);
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Passing false shows the full-screen IsLoading indicator instead of the
            // pull-to-refresh spinner.
            GetData(false);

            Titlebar?.SetSubTitle(Parameter?.OpportunityDescription);
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();

            // Lets a pending repository request stop when the user abandons the loading screen.
            _contactRepository.Cancel();
        }

        public System.Windows.Input.ICommand RefreshCommand
        {
            get;
        }

        #region TapCommand

        public System.Windows.Input.ICommand TapCommand
        {
            get;
        }

        private async void HandleTapCommand(ContactPersonCellModel cell)
        {
            // The _itemTapped guard ignores further taps while a navigation is still awaited, so
            // fast repeated taps open only one page.
            if (cell != null && !_itemTapped)
            {
                _itemTapped = true;
                Analytics.SendEvent(AnalyticsScreenName, "ItemTapped");
                try
                {
                    await _navigationService.NavigateToEntity("ContactPerson", cell.Id);
                }
                catch { }
                _itemTapped = false;
            }
        }

        #endregion

        #region RefreshCommand

        private void HandleRefreshCommand()
        {
            GetData(true);
        }

        #endregion RefreshCommand

        /// <summary>
        /// Async void, so every expected failure is caught inside. The busy flag depends on the
        /// mode: refreshing sets IsRefreshing, isNext sets IsRetrievingNextPage, and neither sets
        /// IsLoading.
        /// </summary>
        private async void GetData(bool refreshing, bool isNext = false)
        {
            // Cleared at the start so a reload can allow paging again after an earlier short page
            // or error.
            this.IsEndOfList = false;
            try
            {
                if (refreshing)
                {
                    this.IsRefreshing = true;
                }
                else if (!isNext)
                {
                    this.IsLoading = true;
                }

                System.Collections.Generic.List<TorveDor.Account.Models.Contacts.ContactListItem> contactList;

                if (isNext)
                {
                    Analytics.SendEvent(AnalyticsScreenName, "GetNextPage");

                    this.IsRetrievingNextPage = true;
                    contactList = await this._contactRepository.GetNextOpportunityContactsAsync(Parameter.OpportunityId);
                }
                else
                {
                    contactList = await this._contactRepository.GetOpportunityContactsAsync(Parameter.OpportunityId);
                    // Cleared only after the await, so the old items stay on screen until the new
                    // first page arrives; a full reload replaces the list rather than appending to
                    // it.
                    ContactList.Clear();
                }
                if (contactList != null)
                {
                    // A page shorter than 20 means no more data: 20 items leave IsEndOfList false,
                    // while 7 items set it true. A null result leaves it false and adds nothing.
                    IsEndOfList = contactList.Count < 20;
                    foreach (var contact in contactList)
                    {
                        ContactList.Add(new ContactPersonCellModel(contact));
                    }
                }

                this.IsRetrievingNextPage = false;
            }
            catch (CalvetroAuthenticationException exception)
            {
                // Authentication failures get their own handler and leave IsEndOfList false.
                await Utilities.HandleAuthenticationException(exception);
            }
            catch (Exception exception)
            {
                // Any other failure marks the end of the list so that no further page is
                // requested, then hands the exception to the shared handler.
                this.IsEndOfList = true;
                await Utilities.HandleException(exception);
            }

            // Runs after success or after a handled failure, using the number of items now shown.
            base.CheckNoDataFound(ContactList.Count);

            // All three flags are cleared whichever one was set, so no indicator stays on after
            // any path.
            this.IsLoading = false;
            this.IsRefreshing = false;
            this.IsRetrievingNextPage = false;
        }
    }
}
