/*
 * Fills an account info card and handles its taps. OnInitialized takes the account from Parameter,
 * and UpdateValues copies its name, code, main contact, main address and contact details into
 * bindable properties and visibility flags. Each property setter raises a change notice only when
 * the value actually differs, so refreshing the card with the same data causes no extra UI
 * updates. Every command sends an analytics event under the screen name set in the constructor
 * before it navigates. A message from the edit screen runs UpdateValues again, so the card shows
 * the saved values.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using TorveDor.Account.Accounts;
using TorveDor.Account.Cells.CellModels;
using TorveDor.Account.Helpers;
using TorveDor.Account.Helpers.Enums;
using TorveDor.Account.Models;
using TorveDor.Account.Repositories;
using Xamarin.Forms;
using CoreIcons = CyveTix.App.Constants.CoreIcons;

namespace TorveDor.Account.ViewModels
{
    public class AccountCardInfoViewModel : CyveTix.App.ViewModels.BaseClasses.BaseViewModel, IAccountCardInfoViewModel
    {
        #region Private fields and properties

        private readonly INavigationService _navigationService;
        private readonly CyveTix.Synergy.Interfaces.IApplicationInfo _applicationInfo;

        /// <summary>
        /// Holds the account that is shown. It is set in OnInitialized from Parameter and refreshed
        /// by the edit-screen message. UpdateValues and all four command handlers read it, and the
        /// handlers use it without a null check, so they must only run after an account has been
        /// loaded.
        /// </summary>
        private Accounts.Account _account;
        private readonly IAccountRepository _accountRepository;

        private string _accountID;

        public string AccountID
        {
            get => _accountID;
            set
            {
                if (string.Equals(_accountID, value, StringComparison.Ordinal)) return;
                _accountID = value;
                RaisePropertyChanged(nameof(AccountID));
            }
        }

        /// <summary>
        /// The label is computed on every read, so bindings always get the translator's current
        /// text.
        /// </summary>
        public string AccountIDLabel => Translator.Translate("1297", "Account Code");

        private bool _accountIDVisible;

        public bool AccountIDVisible
        {
            get => _accountIDVisible;
            set
            {
                if (_accountIDVisible == value) return;
                _accountIDVisible = value;
                RaisePropertyChanged(nameof(AccountIDVisible));
            }
        }

        private string _mainContactName;

        public string MainContactName
        {
            get => _mainContactName;
            set
            {
                if (string.Equals(_mainContactName, value, StringComparison.Ordinal)) return;
                _mainContactName = value;
                RaisePropertyChanged(nameof(MainContactName));
            }
        }

        private string _mainContactJobTitle;

        public string MainContactJobTitle
        {
            get => _mainContactJobTitle;
            set
            {
                if (string.Equals(_mainContactJobTitle, value, StringComparison.Ordinal)) return;
                _mainContactJobTitle = value;
                RaisePropertyChanged(nameof(MainContactJobTitle));
            }
        }

        private string _addressLines;

        public string AddressLines
        {
            get => _addressLines;
            set
            {
                if (string.Equals(_addressLines, value, StringComparison.Ordinal)) return;
                _addressLines = value;
                RaisePropertyChanged(nameof(AddressLines));
            }
        }

        public string MainContactLabel => Translator.Translate("37917", "Main Contact");

        public string ContactLabel => Translator.Translate("8403", "Contact");

        public string AddressLabel => Translator.Translate("6817", "Address");

        /// <summary>
        /// UpdateValues replaces this whole collection instead of clearing it, so a binding
        /// receives one property change and then a list that is already filled.
        /// </summary>
        private ObservableCollection<CardInfoCellModel> _contactInfo;
        public ObservableCollection<CardInfoCellModel> ContactInfo
        {
            get => _contactInfo;
            set
            {
                if (Equals(_contactInfo, value))
                    return;
                _contactInfo = value;
                RaisePropertyChanged(nameof(ContactInfo));
            }
        }

        /// <summary>
        /// Each read asks SvgIconLoader for the chevron stream again.
        /// </summary>
        public System.IO.Stream ChevronIcon => SvgIconLoader.GetStream(CoreIcons.ChevronRight);

        private bool _contactHeaderIsVisible;

        public bool ContactHeaderIsVisible
        {
            get => _contactHeaderIsVisible;
            set
            {
                if (_contactHeaderIsVisible == value)
                    return;
                _contactHeaderIsVisible = value;
                RaisePropertyChanged(nameof(ContactHeaderIsVisible));
            }
        }

        private bool _mainContactIsVisible;

        public bool MainContactIsVisible
        {
            get => _mainContactIsVisible;
            set
            {
                if (_mainContactIsVisible == value) return;
                _mainContactIsVisible = value;
                RaisePropertyChanged(nameof(MainContactIsVisible));
            }
        }

        private bool _addressVisible;

        public bool AddressVisible
        {
            get => _addressVisible;
            set
            {
                if (_addressVisible == value) return;
                _addressVisible = value;
                RaisePropertyChanged(nameof(AddressVisible));
            }
        }

        private bool _isMoreAddresseseVisible;

        /// <summary>
        /// Set true only when the account has more than one address. With zero or one address the
        /// link to the address drawer stays hidden.
        /// </summary>
        public bool IsMoreAddressesVisible
        {
            get => _isMoreAddresseseVisible;
            set
            {
                if (_isMoreAddresseseVisible == value) return;
                _isMoreAddresseseVisible = value;
                RaisePropertyChanged(nameof(IsMoreAddressesVisible));
            }
        }

        private Models.AccountCardInfoMonitorItem _parameter;
        /// <summary>
        /// Must be assigned before OnInitialized runs. Its Account becomes the card's account, and
        /// a null Parameter or Account leaves every field at its default.
        /// </summary>
        public Models.AccountCardInfoMonitorItem Parameter
        {
            get => _parameter;
            set
            {
                if (Equals(_parameter, value)) return;
                _parameter = value;
                RaisePropertyChanged(nameof(Parameter));
            }
        }

        private TitlebarViewModel _titlebar;

        public TitlebarViewModel Titlebar
        {
            get => _titlebar;
            set
            {
                if (Equals(_titlebar, value)) return;
                _titlebar = value;
                RaisePropertyChanged(nameof(Titlebar));
            }
        }

        private IconLabelButtonViewModel _editButton;

        /// <summary>
        /// The setter is private and is used only in the constructor, so the button keeps the
        /// command it was built with.
        /// </summary>
        public IconLabelButtonViewModel EditButton
        {
            get => _editButton;
            private set
            {
                if (Equals(_editButton, value)) return;
                _editButton = value;
                RaisePropertyChanged(nameof(EditButton));
            }
        }

        private bool _isEditVisible;

        public bool IsEditVisible
        {
            get => _isEditVisible;
            set
            {
                if (_isEditVisible == value) return;
                _isEditVisible = value;
                RaisePropertyChanged(nameof(IsEditVisible));
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Each read builds a new Command around the same handler, so two reads never give the same
        /// instance.
        /// </summary>
        public ICommand MoreAddressesCommand => new Command(HandleMoreAddressesCommand);

        private void HandleMoreAddressesCommand(object obj)
        {
            CyveTix.Helpers.AnalyticsCore.SendEvent(AnalyticsScreenName, "MoreAddressesTapped");
            // Passes the whole account to the address list drawer rather than a single address.
            _navigationService.ShowDrawer<IAddressListViewModel>(_account);
        }

        private ICommand _mainContactCommand;
        public ICommand MainContactCommand
        {
            get => _mainContactCommand;
            set
            {
                if (Equals(_mainContactCommand, value))
                    return;
                _mainContactCommand = value;
                RaisePropertyChanged(nameof(MainContactCommand));
            }
        }

        public void HandleMainContactCommand()
        {
            CyveTix.Helpers.AnalyticsCore.SendEvent(AnalyticsScreenName, "MainContactTapped");
            // Opens the contact by the account's MainContactId. UpdateValues hides the main
            // contact row when that id is null, so the row cannot be tapped without an id.
            _navigationService.NavigateToEntity("ContactPerson", _account.MainContactId);
        }

        public ICommand NavigateCommand { get; }

        private void HandleNavigateCommand()
        {
            CyveTix.Helpers.AnalyticsCore.SendEvent(AnalyticsScreenName, "AddressTapped");
            // Builds one search line from the parts that are present, joined by single spaces. For
            // example, street "Main St 1", no zip code and city "Town" give "Main St 1 Town". When
            // the street is missing, the line starts with a space.
            var navigateAddress = "";

            if (!string.IsNullOrEmpty(_account.MainAddressStreet))
                navigateAddress += _account.MainAddressStreet;

            if (!string.IsNullOrEmpty(_account.MainAddressZipCode))
                navigateAddress += " " + _account.MainAddressZipCode;

            if (!string.IsNullOrEmpty(_account.MainAddressCity))
                navigateAddress += " " + _account.MainAddressCity;

            if (!string.IsNullOrEmpty(_account.MainAddressStateDescription))
                navigateAddress += " " + _account.MainAddressStateCode;

            if (!string.IsNullOrEmpty(_account.MainAddressCountryDescription))
                navigateAddress += " " + _account.MainAddressCountryDescription;

            Utilities.NavigateToAddress(navigateAddress);
        }

        /// <summary>
        /// Like MoreAddressesCommand, each read creates a new Command. EditButton keeps the
        /// instance it received in the constructor.
        /// </summary>
        public ICommand EditCommand => new Command(HandleEditCommand);

        private void HandleEditCommand()
        {
            CyveTix.Helpers.AnalyticsCore.SendEvent(AnalyticsScreenName, "EditTapped");
            // IsNewMode false and the same account reference are exactly what the AccountsRefresh
            // handler checks, so a save on this edit screen refreshes this card.
            _navigationService.NavigateTo(typeof(IEditAccountViewModel), new AccountParameter { IsNewMode = false, Account = _account }, null, true);
        }
        #endregion

        #region Constructors
        public AccountCardInfoViewModel(INavigationService navigationservice, CyveTix.Synergy.Interfaces.IApplicationInfo applicationInfo, IAccountRepository accountRepository)
        {
            _navigationService = navigationservice;
            _applicationInfo = applicationInfo;
            _accountRepository = accountRepository;
            // The commands are created here rather than in OnInitialized, so bindings have them as
            // soon as the view model exists.
            MainContactCommand = new Command(HandleMainContactCommand);
            NavigateCommand = new Command(HandleNavigateCommand);
            AnalyticsScreenName = "AccountCardInfo";
            Titlebar = new TitlebarViewModel(Translator.Translate("4637", "Info"), true, false);
            EditButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Edit), Translator.Translate("25319", "Edit"), false, false, false, false, false)
            {
                Command = EditCommand,
            };
            // Refreshes the card when the edit screen reports a saved account. A message without
            // an account, for a new account or for another account leaves the current values in
            // place. The subscription is keyed on this instance, and nothing shown here removes it.
            MessagingCenter.Subscribe<EditAccountViewModel>(this, "AccountsRefresh", sender =>
            {
                var editedAccount = sender?.Parameter?.Account;
                if (editedAccount == null || sender.Parameter.IsNewMode || !ReferenceEquals(editedAccount, _account))
                    return;
                // Keeps the edited account reference, so later navigation commands act on the
                // edited account.
                _account = editedAccount;
                UpdateValues();
            });
        }
        #endregion

        #region Override methods

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Loading is cleared before the values are filled in. UpdateValues works synchronously
            // from the account already in memory, and does not call the repository.
            IsLoading = false;

            _account = Parameter?.Account;
            UpdateValues();
        }

        private void UpdateValues()
        {
            if (_account == null)
                return;

            // Below server version 268, IsEditVisible is never set here and keeps its default of
            // false.
            if (_applicationInfo.ServerInfo.ServerVersion >= 268d)
            {
                // Edit is offered only when the account lists an action named exactly "Save" and
                // the device is a phone. On a tablet the button stays hidden even if saving is
                // allowed.
                IsEditVisible = _account.Actions.Any(a => a.Name.Equals("Save")) &&
                               Device.Idiom == TargetIdiom.Phone;
            }

            IsMoreAddressesVisible = _account.Addresses.Count > 1;
            MainContactName = _account.MainContactName;
            MainContactJobTitle = _account.MainContactJobDescription;
            MainContactIsVisible = _account.MainContactId != null;

            // Null or whitespace-only parts become empty strings, so they add nothing to the line
            // but the separating spaces.
            var street = string.IsNullOrWhiteSpace(_account.MainAddressStreet) ? string.Empty : _account.MainAddressStreet;
            var zipcode = string.IsNullOrWhiteSpace(_account.MainAddressZipCode) ? string.Empty : _account.MainAddressZipCode;
            var city = string.IsNullOrWhiteSpace(_account.MainAddressCity) ? string.Empty : _account.MainAddressCity;
            // The comma follows only a non-empty street. Street "Main St 1", zip "1234" and city
            // "Town" give "Main St 1, 1234 Town". Without a street the same values give " 1234
            // Town".
            var comma = !string.IsNullOrEmpty(street) ? "," : string.Empty;

            AddressLines = $"{street}{comma} {zipcode} {city}";

            // The country goes on its own second line when it has text.
            if(!string.IsNullOrWhiteSpace(_account.MainAddressCountryDescription))
                AddressLines += $"\n{_account.MainAddressCountryDescription}";
            // With street, zip, city and country all empty, AddressLines is two spaces, which
            // counts as whitespace, so the address row is hidden.
            AddressVisible = !string.IsNullOrWhiteSpace(AddressLines);

            // Cells appear in a fixed order: phone, mobile, web address, email. Each one is added
            // only when its value is non-empty, and each gets the screen name for its own
            // analytics.
            ContactInfo = new ObservableCollection<CardInfoCellModel>();
            if (!string.IsNullOrEmpty(_account.PhoneNumber))
                ContactInfo.Add(new CardInfoCellModel(Translator.Translate("22179", "phone"), _account.PhoneNumber, SvgIconLoader.GetStream(CoreIcons.Phone), ContactCellAction.Call, AnalyticsScreenName));
            if (!string.IsNullOrEmpty(_account.MainContactMobileNumber))
                ContactInfo.Add(new CardInfoCellModel(Translator.Translate("24549", "mobile"), _account.MainContactMobileNumber, SvgIconLoader.GetStream(CoreIcons.MobilePhone), ContactCellAction.Call, AnalyticsScreenName));
            if (!string.IsNullOrEmpty(_account.WebAddress))
                ContactInfo.Add(new CardInfoCellModel(Translator.Translate("24646", "web address"), _account.WebAddress, SvgIconLoader.GetStream(CoreIcons.Website), ContactCellAction.BrowseWebsite, AnalyticsScreenName));
            if (!string.IsNullOrEmpty(_account.EmailAddress))
                ContactInfo.Add(new CardInfoCellModel(Translator.Translate("39343", "email"), _account.EmailAddress, SvgIconLoader.GetStream(CoreIcons.Mail), ContactCellAction.Email, AnalyticsScreenName));
            // The contact header shows only when at least one cell was added.
            ContactHeaderIsVisible = ContactInfo.Count > 0;
            // Titlebar is built in the constructor, but the null-conditional calls still let
            // UpdateValues run if Titlebar has been set to null.
            Titlebar?.ShowHide(Device.Idiom == TargetIdiom.Phone, true);
            Titlebar?.SetSubTitle(_account.Name);

            // Visibility is decided on the raw code, and only the displayed value is trimmed.
            if (!string.IsNullOrEmpty(_account.AccountCode))
            {
                AccountIDVisible = true;
                AccountID = _account.AccountCode?.Trim();
            }
            else
            {
                AccountIDVisible = false;
            }
        }
        #endregion
    }
}
