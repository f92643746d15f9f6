/*
 * Shows the contact passed in Parameter as an account section, a full-name subtitle and a list of
 * contact cells. OnInitialized calls GetData once, which copies Parameter.Contact into _contact
 * and fills the bindable properties from it, so Parameter has to be set before initialization.
 * AccountCommand then uses that cached contact to open its account. Each phone, mobile and email
 * value becomes a cell only when it is non-empty, and the contact header is shown only if at least
 * one cell was added.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using TorveDor.Account.Cells.CellModels;
using TorveDor.Account.Helpers;
using TorveDor.Account.Models;
using TorveDor.Account.Models.Contacts;
using TorveDor.Account.Repositories;
using Xamarin.Forms;
using Enums = TorveDor.Account.Helpers.Enums;

namespace TorveDor.Account.ViewModels
{
    public class ContactCardInfoViewModel : BaseViewModel, IContactCardInfoViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IContactRepository _repository;
        /// <summary>
        /// Cached by GetData from Parameter.Contact; HandleAccountCommand reads its AccountId, so
        /// it stays null when Parameter or its Contact was missing at initialization.
        /// </summary>
        private Contact _contact;
        private ICommand _accountCommand;
        private ContactCardInfoMonitorItem _monitorItem;

        /// <summary>
        /// Initializes a new instance of the ContactCardInfoViewModel class.
        /// </summary>
        /// <param name="navigationService">Allows us to change pages in the app.</param>
        /// <param name="repository">Handles the queries to and from the backend</param>
        public ContactCardInfoViewModel(INavigationService navigationService, IContactRepository repository)
        {
            _navigationService = navigationService;
            _repository = repository;
            AccountCommand = new Command(HandleAccountCommand);
            AnalyticsScreenName = "ContactCardInfo";
            Titlebar = new TitlebarViewModel(Translator.Translate("4637", "Info"), true, false);
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // GetData reads Parameter, so this must run after base initialization and after the
            // navigation parameter has been assigned.
            GetData();
        }
        #region Properties

        public ContactCardInfoMonitorItem Parameter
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

        public string AccountLabel => Translator.Translate("8", "Account");
        
        public string ContactLabel => Translator.Translate("8403", "Contact");
        
                private string _accountName;
        public string AccountName
        {
            get => _accountName;
            set
            {
                if (string.Equals(_accountName, value))
                {
                    return;
                }
                _accountName = value;
                OnPropertyChanged();
            }
        }
        
                private string _accountType;
        public string AccountType
        {
            get => _accountType;
            set
            {
                if (string.Equals(_accountType, value))
                {
                    return;
                }
                _accountType = value;
                OnPropertyChanged();
            }
        }
        
                private bool _contactHeaderIsVisible;
        /// <summary>
        /// Set by GetData to true only when ContactInfo received at least one cell, so a contact
        /// with no phone, mobile or email hides the header.
        /// </summary>
        public bool ContactHeaderIsVisible
        {
            get => _contactHeaderIsVisible;
            set
            {
                if (_contactHeaderIsVisible == value)
                {
                    return;
                }
                _contactHeaderIsVisible = value;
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
        
                private ObservableCollection<CardInfoCellModel> _contactInfo;
        public ObservableCollection<CardInfoCellModel> ContactInfo
        {
            get => _contactInfo;
            set
            {
                if (Equals(_contactInfo, value))
                {
                    return;
                }

                _contactInfo = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Commands

        public ICommand AccountCommand
        {
            get => _accountCommand;
            set
            {
                if (Equals(_accountCommand, value))
                {
                    return;
                }

                _accountCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Navigates to the account this contact is connected to
        /// </summary>
        private void HandleAccountCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "AccountTapped");
            // Opens the entity of type "Account" whose id is the AccountId of the contact cached
            // by GetData.
            _navigationService.NavigateToEntity("Account", _contact.AccountId);
        }

        #endregion
        /// <summary>
        /// Fills the page with the details of the contact passed as parameter
        /// </summary>
        private void GetData()
        {
            // A null Parameter or null Contact skips the whole fill block, but the title bar
            // placement and IsLoading below still run, so the page stops loading with empty
            // fields.
            _contact = Parameter?.Contact;
            if (_contact != null)
            {
                AccountName = _contact.AccountName;
                AccountType = _contact.AccountTypeDescription;
                Titlebar?.SetSubTitle(_contact.FullName);
                // A fresh collection replaces any previous one; the later Add calls raise change
                // notifications on it rather than on the ContactInfo property.
                ContactInfo = new ObservableCollection<CardInfoCellModel>();
                // Cells are added in a fixed order: phone, mobile, email. For example, a contact
                // with an email and a mobile number but no phone gets two cells, mobile then
                // email, and ContactHeaderIsVisible becomes true.
                if (!string.IsNullOrEmpty(_contact.PhoneNumber))
                {
                    // Phone and mobile cells both use the Call action and differ only in label and
                    // icon; the email cell uses the Email action.
                    ContactInfo.Add(new CardInfoCellModel(Translator.Translate("22179", "phone"), _contact.PhoneNumber,
                        SvgIconLoader.GetStream(CoreIcons.Phone), Enums.ContactCellAction.Call, AnalyticsScreenName));
                }
                if (!string.IsNullOrEmpty(_contact.MobileNumber))
                {
                    ContactInfo.Add(new CardInfoCellModel(Translator.Translate("24549", "mobile"), _contact.MobileNumber,
                        SvgIconLoader.GetStream(CoreIcons.MobilePhone), Enums.ContactCellAction.Call, AnalyticsScreenName));
                }
                if (!string.IsNullOrEmpty(_contact.EmailAddress))
                {
                    ContactInfo.Add(new CardInfoCellModel(Translator.Translate("39343", "email"), _contact.EmailAddress,
                        SvgIconLoader.GetStream(CoreIcons.Mail), Enums.ContactCellAction.Email, AnalyticsScreenName));
                }
                ContactHeaderIsVisible = ContactInfo.Count > 0;
            }
            
            // Only phones reserve space for the title bar and show it; on other idioms it is
            // hidden and no space is kept.
            ReserveSpaceForTitleBar = Device.Idiom == TargetIdiom.Phone;
            Titlebar?.ShowHide(ReserveSpaceForTitleBar, true);
            // Cleared whether or not a contact was found, so the loading state never outlasts
            // GetData.
            IsLoading = false;
        }
    }
}
