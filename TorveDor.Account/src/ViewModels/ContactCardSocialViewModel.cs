/*
 * Loads the external references of the contact in Parameter from the account repository and shows
 * one cell for each. OnInitialized starts GetData, which is async void, so initialization returns
 * before the fetch ends and the page fills in later. GetData resets the list, queries references
 * of type "ContactPerson" for the contact's id, and passes authentication failures and other
 * exceptions to separate Utilities handlers. After that it sets the subtitle and title bar and
 * clears IsLoading, then reports the final cell count to CheckNoDataFound.
 */
using System.Collections.ObjectModel;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using TorveDor.Account.Cells.CellModels;
using TorveDor.Account.Helpers;
using TorveDor.Account.Models;
using TorveDor.Account.Models.Accounts;
using TorveDor.Account.Repositories;
using Xamarin.Forms;

namespace TorveDor.Account.ViewModels
{
    public class ContactCardSocialViewModel : BaseViewModel, IContactCardSocialViewModel
    {
        private readonly IAccountRepository _accountRepository;
        private ContactCardSocialMonitorItem _monitorItem;

        /// <summary>
        /// Initializes a new instance of the ContactCardSocialViewModel class.
        /// </summary>
        /// <param name="repository">Handles the queries to and from the backend</param>
        public ContactCardSocialViewModel(IAccountRepository repository)
        {
            _accountRepository = repository;
            AnalyticsScreenName = "ContactCardSocial";
            Titlebar = new TitlebarViewModel(Translator.Translate("41543", "Social"), true, false);
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            GetData();
        }

        #region Properties

        private ObservableCollection<CardInfoCellModel> _externalReferences;
        public ObservableCollection<CardInfoCellModel> ExternalReferences
        {
            get => _externalReferences;
            set
            {
                if (Equals(_externalReferences, value))
                {
                    return;
                }

                _externalReferences = value;
                OnPropertyChanged();
            }
        }

        public ContactCardSocialMonitorItem Parameter
        {
            get => _monitorItem;
            set
            {
                if (Equals(_monitorItem, value))
                {
                    return;
                }
                _monitorItem = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Determines if the page should reserve space for the title bar.
        /// </summary>
        private bool _reserveSpaceForTitleBar;
        public bool ReserveSpaceForTitleBar
        {
            get => _reserveSpaceForTitleBar;
            set
            {
                if (_reserveSpaceForTitleBar == value)
                {
                    return;
                }
                _reserveSpaceForTitleBar = value;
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
        #endregion

        private async void GetData()
        {
            // Created before the Parameter check so the count read at the end is defined even with
            // no parameter; a null Parameter gives CheckNoDataFound(0).
            ExternalReferences = new ObservableCollection<CardInfoCellModel>();
            if (Parameter != null)
            {
                var contact = Parameter.Contact;
                try
                {
                    // The awaited result is enumerated once and each reference becomes one cell;
                    // if enumeration fails midway, the cells already added stay in the list.
                    foreach (var externalReference in await _accountRepository.GetExternalReferences("ContactPerson", contact.Id))
                    {
                        var cell = new CardInfoCellModel(externalReference, AnalyticsScreenName);
                        ExternalReferences.Add(cell);
                    }
                }
                catch (CalvetroAuthenticationException exc)
                {
                    await Utilities.HandleAuthenticationException(exc);
                }
                catch (System.Exception exc)
                {
                    await Utilities.HandleException(exc);
                }
                // Runs after both a successful load and a handled failure, so the subtitle and
                // title bar are set either way; only phones reserve space for the title bar.
                Titlebar?.SetSubTitle(contact.FullName);
                ReserveSpaceForTitleBar = Device.Idiom == TargetIdiom.Phone;
                Titlebar?.ShowHide(ReserveSpaceForTitleBar, true);
            }

            // Loading ends after the fetch has finished or failed; with three references the count
            // passed on is 3, with none it is 0.
            IsLoading = false;
            CheckNoDataFound(ExternalReferences.Count);
        }
    }
}
