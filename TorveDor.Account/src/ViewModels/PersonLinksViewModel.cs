/*
 * Loads the links of one person into a list of tappable cards and sends each tap to the matching
 * entity screen. After initialization, GetData reads the person id from Parameter, fetches the
 * links through the account repository and wraps each link in a card whose tap callback is
 * HandleItemTappedCommand. Parameter has to be set before initialization, because it is read only
 * once, at that point.
 */
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using TorveDor.Account.Cells.CellModels;
using TorveDor.Account.Helpers.Enums;
using TorveDor.Account.Models;
using TorveDor.Account.Models.Accounts;
using TorveDor.Account.Repositories;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
namespace TorveDor.Account.ViewModels
{
    public class PersonLinksViewModel : BaseViewModel, IPersonLinksViewModel
    {
        private readonly IAccountRepository _accountRepository;
        private readonly INavigationService _navigationService;
        private ObservableCollection<CardInfoCellModel> _personLinks;
        public ObservableCollection<CardInfoCellModel> PersonLinks
        {
            get => _personLinks;
            set => SetProperty(ref _personLinks, value);
        }

        private PersonLinksMonitorItem _parameter;
        public PersonLinksMonitorItem Parameter
        {
            get => _parameter;
            set => SetProperty(ref _parameter, value);
        }
        private bool _reserveSpaceForTitleBar;
        public bool ReserveSpaceForTitleBar
        {
            get => _reserveSpaceForTitleBar;
            set => SetProperty(ref _reserveSpaceForTitleBar, value);
        }
        private TitlebarViewModel _titlebar;
        public TitlebarViewModel Titlebar
        {
            get => _titlebar;
            set => SetProperty(ref _titlebar, value);
        }
        /// <summary>
        /// Dispatches on the cell's action. An account card logs an analytics event and opens the
        /// "Account" entity with the cell's Id, and a contact card does the same for
        /// "ContactPerson". Any other action does nothing.
        /// </summary>
        private void HandleItemTappedCommand(CardInfoCellModel cell)
        {
            if (cell.Action == ContactCellAction.AccountCard)
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "NaturalPersonTapped", "Account");
                _navigationService.NavigateToEntity("Account", cell.Id);
            }
            else if (cell.Action == ContactCellAction.ContactCard)
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "NaturalPersonTapped", "Contact");
                _navigationService.NavigateToEntity("ContactPerson", cell.Id);
            }
        }
        public PersonLinksViewModel(IAccountRepository accountRepository, INavigationService navigationService)
        {
            _accountRepository = accountRepository;
            _navigationService = navigationService;
            AnalyticsScreenName = "PersonLinks";
            Titlebar = new TitlebarViewModel(Translator.Translate("8731", "Links"));
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            GetData();
        }

        /// <summary>
        /// This is async void, so callers cannot await it. It handles its own failures and clears
        /// IsLoading at the end, also when Parameter is null or the fetch throws.
        /// </summary>
        async void GetData()
        {
            // The list is replaced with an empty collection first, so the view shows nothing stale
            // when Parameter is null or the fetch fails.
            PersonLinks = new ObservableCollection<CardInfoCellModel>();
            if (Parameter != null)
            {
                var personId = Parameter.PersonId;
                try
                {
                    var personLinks = await _accountRepository.GetPersonLinks(personId);
                    foreach (var link in personLinks)
                    {
                        var cell = new CardInfoCellModel(link, AnalyticsScreenName);
                        // Cards are added one at a time to the bound collection, so the list grows
                        // as each card is created rather than appearing all at once.
                        cell.CellTapped = HandleItemTappedCommand;
                        PersonLinks.Add(cell);
                    }
                }
                catch (CalvetroAuthenticationException eae)
                {
                    await Utilities.HandleException(eae);
                }
                catch (Exception ex)
                {
                    await Utilities.HandleException(ex);
                }
            }
            // Space for the title bar is reserved only on phones, and the title bar is shown or
            // hidden to match.
            ReserveSpaceForTitleBar = Device.Idiom == TargetIdiom.Phone;
            Titlebar?.ShowHide(ReserveSpaceForTitleBar);
            IsLoading = false;
        }
        
    }
}
