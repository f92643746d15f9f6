/*
 * Drives the account detail card. It loads one account by the Guid in Parameter from the account
 * repository, then fills the header properties, status colour and image. It also shows or hides
 * monitor sections by server version and by the account's own monitor flags, and adds call, email,
 * website and navigate buttons only when the account has the data and the device can act on it.
 * The command handlers read the loaded _account, so they depend on GetData having succeeded first.
 * MessagingCenter messages reload the card after a save or refresh. On tablets, tapping a monitor
 * swaps the embedded detail view and decides which edit screen the edit button opens.
 */
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using CyveTix.Synergy.Interfaces;
using TorveDor.Account.Accounts;
using TorveDor.Account.Helpers;
using TorveDor.Account.Models.Accounts;
using TorveDor.Account.Repositories;
using TorveDor.Document.Models;
using CyveTix.Synergy.Helpers;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace TorveDor.Account.ViewModels
{
    /// <summary>
    /// Card view model for a single account, filling the MonitorItems, ActionButtons and IsLoading
    /// members it uses from the loaded account.
    /// </summary>
    public class AccountCardViewModel : CyveTix.Synergy.ViewModels.BaseCardViewModel, IAccountCardViewModel
    {
        #region private

        /// <summary>
        /// The loaded account. It is null until GetData's repository call returns, and it is
        /// replaced wholesale by an AccountDetailsSaved message for the same Id. The command
        /// handlers dereference it without a null check, so they rely on a successful load.
        /// </summary>
        private Accounts.Account _account;
        private readonly IAccountRepository _accountRepository;
        /// <summary>
        /// Set by OnLoadingCancelled so the failure paths in GetData skip their own GoBack. Without
        /// it, a cancelled load would navigate back twice: once from the cancel and again from the
        /// failed or null result.
        /// </summary>
        private bool _loadingCancelled;
        /// <summary>
        /// Sections for which the tablet edit button may be shown. AccountCardSocial and
        /// AccountCardRemarks also receive the account object in GetParametersForMonitor, but they
        /// are not in this list, so tapping them never shows edit.
        /// </summary>
        private readonly List<string> _editableMonitorItems = new List<string> { "AccountCardInfo", "AccountCardFinance", "AccountCardMarketing", "AccountCardRelations", "AccountCardFreeFields" };

        #endregion

        #region constructor

        public AccountCardViewModel(IAccountRepository accountRepository, INavigationService navigationService, IApplicationInfo applicationInfo)
            : base(navigationService, applicationInfo)
        {
            _accountRepository = accountRepository;
            _navigationService = navigationService;

            EmailCommand = new Command(HandleEmailCommand);
            CallCommand = new Command(HandleCallCommand);
            WebsiteCommand = new Command(HandleWebsiteCommand);
            NavigateCommand = new Command(HandleNavigateCommand);
            // Edit and delete are offered only if the container can resolve an
            // IEditAccountViewModel. With IfUnresolved.ReturnDefault a missing registration yields
            // null instead of throwing, and that null is what this check relies on.
            var accountEditNotAllowed = DryIoc.Resolver.Resolve<IEditAccountViewModel>(CyveTix.App.IoC.Container, DryIoc.IfUnresolved.ReturnDefault) == null;
            EditCommand = new Command(HandleEditCommand);
            EditButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Edit), Translator.Translate("25319","Edit"))
                         {
                             Command = EditCommand
                         };
            // This visibility is separate from IsEditVisible and IsDeleteVisible, which GetData
            // later sets from the account's allowed actions.
            if (accountEditNotAllowed)
            {
                EditButton.SetVisible(false);
            }
            DeleteCommand = new AsyncCommand(HandleDeleteCommand);
            DeleteButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Delete), CyveTix.App.Helpers.Translator.Translate("25319", "Delete"))
                           {
                               Command = DeleteCommand
                           };
            if (accountEditNotAllowed)
            {
                DeleteButton.SetVisible(false);
            }
            AnalyticsScreenName = "AccountCard";
            //Refreshing data after saving account
            MessagingCenter.Subscribe<BaseViewModel, Accounts.Account>(this, "AccountDetailsSaved", (sender, data) =>
            {
                // Only a save of the account shown here reloads the card; saves of other accounts
                // are ignored.
                if (data?.Id != _account?.Id)
                {
                    return;
                }
                // The saved object replaces _account. GetData is then called with its default
                // argument, so it still fetches the account again by Parameter and overwrites this
                // object once the fetch completes.
                _account = data;
                GetData();
            });
            // Reloads on AccountsRefresh sent with EditAccountViewModel as the sender type.
            // MessagingCenter matches on the generic sender type, so the AccountsRefresh this
            // class sends as BaseViewModel after a delete does not reach this subscription.
            MessagingCenter.Subscribe<EditAccountViewModel>(this, "AccountsRefresh", sender =>
            {
                GetData();
            });
        }
        #endregion

        #region ICommands

        public ICommand DeleteCommand { get; }

        public ICommand EditCommand { get; }

        /// <summary>
        /// Asks for confirmation, runs the server-side Delete action through the repository,
        /// broadcasts AccountsRefresh and navigates back. Answering No does nothing, not even the
        /// analytics event. If the action throws, the exception goes to HandleException and the
        /// card stays open.
        /// </summary>
        public async Task HandleDeleteCommand()
        {
            var yesNoDialog = await Utilities.ShowDialog(Translator.Translate("16636", "Delete"),
                                                         Translator.Translate("39053", "Are you sure?"),
                                                         Translator.Translate("1014", "Yes"),
                                                         Translator.Translate("1015", "No"));
            if (yesNoDialog)
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "DeleteTapped");
                try
                {
                    // The refresh message and GoBack run only if this await completes without
                    // throwing.
                    await _accountRepository.DoAction(_account.Id, _account.AccountTypeCode, "Delete", _account.Properties, null);
                    // Sent with BaseViewModel as the sender type, so only subscribers registered
                    // for that type receive it.
                    MessagingCenter.Send((BaseViewModel)this, "AccountsRefresh");
                    await _navigationService.GoBack();
                }
                catch (Exception e)
                {
                    await Utilities.HandleException(e);
                }
            }
        }
        /// <summary>
        /// Chooses between the full edit screen and a section editor. Phones always get the full
        /// IEditAccountViewModel screen. Tablets get it only when the selected monitor is
        /// AccountCardInfo; for any other selected monitor, that monitor is passed as Section to
        /// IEditAccountDetailsViewModel. On a tablet with no monitor tapped yet, nothing opens.
        /// Example: a tablet with AccountCardFinance selected opens the details editor for that
        /// section.
        /// </summary>
        private void HandleEditCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "EditTapped");
            if (Device.Idiom == TargetIdiom.Phone || (_selectedMonitor != null && "AccountCardInfo".Equals(_selectedMonitor.Identifier)))
            { 
                _navigationService.NavigateTo(typeof(IEditAccountViewModel), new AccountParameter()
                                                                                        {
                                                                                            IsNewMode = false,
                                                                                            Account = _account
                                                                                        }, null, true);
            }
            else if (_selectedMonitor != null)
            {
                _navigationService.NavigateTo(typeof(IEditAccountDetailsViewModel), new EditAccountParameter()
                                                                                            {
                                                                                                Account = _account,
                                                                                                Section = _selectedMonitor,
                                                                                                NeedsBack2 = false
                                                                                            }, null, true);
            }
        }

        public ICommand CallCommand { get; }
        /// <summary>
        /// Dials the account phone number, falling back to the main contact's mobile number when
        /// the phone number is empty. With neither number, nothing happens and no message is shown.
        /// FeatureNotSupportedException gets a user message and is logged as handled; any other
        /// exception is only logged.
        /// </summary>
        private void HandleCallCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "CallTapped");
            try
            {
                if (!string.IsNullOrEmpty(_account.PhoneNumber))
                {
                    Messaging.DoPhoneCall(_account.PhoneNumber);
                }
                else if (!string.IsNullOrEmpty(_account.MainContactMobileNumber))
                {
                    Messaging.DoPhoneCall(_account.MainContactMobileNumber);
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
				// Feature not supported on device
				Utilities.ShowMessage(Translator.TranslateToDo("Unable to make the call, check if your device supports calling."));
                AnalyticsCore.SendException(fnsEx, nameof(AccountCardViewModel), "HandleCallCommand", "Handled");
			}
            catch (Exception ex) 
            {
				// Other error has occurred.
				AnalyticsCore.SendException(ex, nameof(AccountCardViewModel), "HandleCallCommand");
			}
        }

        public ICommand EmailCommand { get; }
        /// <summary>
        /// Does nothing when no mail client is selected. GetData shows the email button only when
        /// EmailAddress is not blank and the client reports CanSendEmail.
        /// </summary>
        private void HandleEmailCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "EmailTapped");
            var mailClientHandler = Utilities.GetSelectedMailClient();
            if (mailClientHandler != null)
            {
                try
                {
                    mailClientHandler.SendEmail(_account.EmailAddress);
				}
                catch (FeatureNotSupportedException fnsEx)
                {
					// Feature not supported on device
					Utilities.ShowMessage(Translator.TranslateToDo("Unable to send email. Check if you have an email client configured."));
					AnalyticsCore.SendException(fnsEx, nameof(AccountCardViewModel), "HandleEmailCommand", "Handled");
				}
                catch (Exception ex)
                {
                    // Other error has occurred.
                    AnalyticsCore.SendException(ex, "AcountCardViewModel", "HandleEmailCommand");
                }
            }
        }

        public ICommand WebsiteCommand { get; }
        /// <summary>
        /// GetData adds this button only when WebAddress is not blank.
        /// </summary>
        private void HandleWebsiteCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "WebsiteTapped");
            Messaging.OpenWebsiteAsync(_account.WebAddress);
        }

        public ICommand NavigateCommand { get; }
        /// <summary>
        /// Builds a one-line address from the non-empty main address parts, in the order street,
        /// zip, city, state and country, and hands it to NavigateToAddress. Parts after the street
        /// are prefixed with a space. Example: street "Main 1", zip "1234" and city "Town" give
        /// "Main 1 1234 Town". If the street is empty, the result starts with a space.
        /// </summary>
        private void HandleNavigateCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "NavigateTapped");
            string address = "";
            if (!string.IsNullOrEmpty(_account.MainAddressStreet))
            {
                address += _account.MainAddressStreet;
            }
            if (!string.IsNullOrEmpty(_account.MainAddressZipCode))
            {
                address += " " + _account.MainAddressZipCode;
            }
            if (!string.IsNullOrEmpty(_account.MainAddressCity))
            {
                address += " " + _account.MainAddressCity;
            }
            if (!string.IsNullOrEmpty(_account.MainAddressStateDescription))
            {
                address += " " + _account.MainAddressStateCode;
            }
            if (!string.IsNullOrEmpty(_account.MainAddressCountryDescription))
            {
                address += " " + _account.MainAddressCountryDescription;
            }
            Utilities.NavigateToAddress(address);
        }

        #endregion

        #region IConnectorViewModel

        private Guid _parameter;
        /// <summary>
        /// Guid of the account to show. GetData loads by it, and monitors receive it as AccountId
        /// for Document and Contact, and as EntityValue for Request. Like the other properties
        /// here, it raises a change only when the value differs.
        /// </summary>
        public Guid Parameter
        {
            get { return _parameter; }
            set
            {
                if (_parameter != value)
                {
                    _parameter = value;
                    RaisePropertyChanged();
                }
            }
        }
        private Color _statusColor;
        /// <summary>
        /// Set by GetData from the account Status, using colours taken from the application
        /// resources.
        /// </summary>
        public Color StatusColor
        {
            get { return _statusColor; }
            set
            {
                if (_statusColor != value)
                {
                    _statusColor = value;
                    RaisePropertyChanged();
                }
            }
        }
        private string _statusDescription;
        /// <summary>
        /// Copied from the account on each load.
        /// </summary>
        public string StatusDescription
        {
            get { return _statusDescription; }
            set
            {
                if (!string.Equals(_statusDescription, value, StringComparison.Ordinal))
                {
                    _statusDescription = value;
                    RaisePropertyChanged();
                }
            }
        }
        private string _name;
        /// <summary>
        /// Copied from the account name on each load. The Opportunities, Reports and
        /// AccountCardNearby monitors receive this value rather than reading _account.Name.
        /// </summary>
        public string AccountName
        {
            get { return _name; }
            set
            {
                if (!string.Equals(_name, value, StringComparison.Ordinal))
                {
                    _name = value;
                    RaisePropertyChanged();
                }
            }
        }
        private string _type;
        /// <summary>
        /// Display text that AccountTypeHelper produces from the type code and type description,
        /// also passed to the AccountCardNearby monitor.
        /// </summary>
        public string AccountType
        {
            get { return _type; }
            set
            {
                if (!string.Equals(_type, value, StringComparison.Ordinal))
                {
                    _type = value;
                    RaisePropertyChanged();
                }
            }
        }
        #region Simple card buttons

        // The simple card shows the same four actions as separate buttons.
        public string CallLabel => Translator.Translate("6064", "Call");
        public string EmailLabel => Translator.Translate("39343", "Email");
        public string WebsiteLabel => Translator.Translate("325", "Website");
        public string NavigateLabel => Translator.Translate("43021", "Navigate");
        public Stream PhoneIcon => SvgIconLoader.GetStream(CoreIcons.Phone);
        public Stream MailIcon => SvgIconLoader.GetStream(CoreIcons.Mail);
        public Stream WebsiteIcon => SvgIconLoader.GetStream(CoreIcons.Website);
        public Stream NearbyIcon => SvgIconLoader.GetStream(CoreIcons.Navigate);

        /// <summary>
        /// This class only ever sets these flags to true, in GetData alongside adding the matching
        /// action button. A reload does not set them back to false.
        /// </summary>
        private bool _callButtonVisible;
        public bool CallButtonVisible
        {
            get => _callButtonVisible;
            set => SetProperty(ref _callButtonVisible, value);
        }

        private bool _emailButtonVisible;
        public bool EmailButtonVisible
        {
            get => _emailButtonVisible;
            set => SetProperty(ref _emailButtonVisible, value);
        }

        private bool _websiteButtonVisible;
        public bool WebsiteButtonVisible
        {
            get => _websiteButtonVisible;
            set => SetProperty(ref _websiteButtonVisible, value);
        }

        private bool _navigateButtonVisible;
        public bool NavigateButtonVisible
        {
            get => _navigateButtonVisible;
            set => SetProperty(ref _navigateButtonVisible, value);
        }

        #endregion

        private ImageSource _image;
        /// <summary>
        /// Set at the end of GetData, after IsLoading has already been cleared.
        /// </summary>
        public ImageSource Image
        {
            get { return _image; }
            set
            {
                if (_image == value) return;

                _image = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// True when the server version is below 268 or the account offers a Save action. It gates
        /// the tablet edit button in HandleMonitorTapCommandForTablet, while on phones GetData sets
        /// IsEditVisible directly.
        /// </summary>
        private bool _isEditAllowed;

        private bool _isEditVisible;
        /// <summary>
        /// Reset to false at the start of each load in GetData. On tablets, a monitor tap then
        /// turns it on per section.
        /// </summary>
        public bool IsEditVisible
        {
            get { return _isEditVisible; }
            set
            {
                if (_isEditVisible != value)
                {
                    _isEditVisible = value;
                    RaisePropertyChanged();
                }
            }
        }

        private bool _isDeleteVisible;
        /// <summary>
        /// True when any of the account's actions is named Delete, compared ignoring case.
        /// </summary>
        public bool IsDeleteVisible
        {
            get { return _isDeleteVisible; }
            set
            {
                if (_isDeleteVisible != value)
                {
                    _isDeleteVisible = value;
                    RaisePropertyChanged();
                }
            }
        }

        private IconLabelButtonViewModel _editButton;

        public IconLabelButtonViewModel EditButton
        {
            get { return _editButton; }
            set
            {
                if (Equals(_editButton, value)) return;

                _editButton = value;
                RaisePropertyChanged();
            }
        }

        private IconLabelButtonViewModel _deleteButton;

        public IconLabelButtonViewModel DeleteButton
        {
            get { return _deleteButton; }
            set
            {
                if (Equals(_deleteButton, value)) return;

                _deleteButton = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The monitor last tapped on a tablet. It stays null until the first tap, and while it is
        /// null the edit command does nothing on tablets.
        /// </summary>
        private MonitorItem _selectedMonitor;

        private ContentView _cardDetails;

        /// <summary>
        /// Content for the tablet's detail area, replaced on each monitor tap.
        /// </summary>
        public ContentView CardDetails
        {
            get { return _cardDetails; }
            set
            {
                if (_cardDetails != value)
                {
                    _cardDetails = value;
                    RaisePropertyChanged();
                }
            }
        }

        #endregion

        #region overrides
        /// <summary>
        /// The first load happens here, so Parameter must already be set, because GetData fetches
        /// the account by it.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            GetData();
        }
        /// <summary>
        /// Cancels repository work whenever the view disappears.
        /// </summary>
        protected override void OnViewIsDisappearing(object sender, EventArgs e)
        {
            base.OnViewIsDisappearing(sender, e);
            _accountRepository.Cancel();
        }
        /// <summary>
        /// Drops the AccountsRefresh subscription registered in the constructor.
        /// </summary>
        public override void OnViewDestroyed()
        {
            base.OnViewDestroyed();
            MessagingCenter.Unsubscribe<EditAccountViewModel>(this, "AccountsRefresh");
        }

        /// <summary>
        /// Remembers the tapped item for the edit command, shows edit only for sections in
        /// _editableMonitorItems when editing is allowed, and loads the item's view model content
        /// into CardDetails. When editing is not allowed, IsEditVisible keeps the false value
        /// GetData gave it.
        /// </summary>
        protected override void HandleMonitorTapCommandForTablet(MonitorItem item)
        {
            _selectedMonitor = item;
            if (_isEditAllowed)
            {
                IsEditVisible = _editableMonitorItems.Contains(item.Identifier);
            }
            CardDetails = _navigationService.GetNavigationContent(item.ViewModelType, _page, item);
        }

        /// <summary>
        /// Builds the navigation parameters each monitor needs from the loaded account, chosen by
        /// the monitor identifier. A null or unmatched identifier gets an empty dictionary.
        /// Example: Contact receives AccountId from Parameter, the account name and the account
        /// type description.
        /// </summary>
        protected override Dictionary<string, object> GetParametersForMonitor(MonitorItem item)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            if (item.Identifier != null)
            {
                if (item.Identifier.Equals("Document"))
                {
                    parameters.Add(MonitorParameters.AccountId, Parameter);
                    parameters.Add(MonitorParameters.AccountName, _account.Name);
                }
                else if (item.Identifier.Equals("Contact"))
                {
                    parameters.Add(MonitorParameters.AccountId, Parameter);
                    parameters.Add(MonitorParameters.AccountName, _account.Name);
                    parameters.Add(MonitorParameters.AccountTypeDescription, _account.AccountTypeDescription);
                }
                else if (item.Identifier.Equals("Request"))
                {
                    parameters.Add(MonitorParameters.EntityName, "Account");
                    parameters.Add(MonitorParameters.EntityValue, Parameter);
                    parameters.Add(MonitorParameters.EntityDisplayValue, _account.Name);
                    // On tablets the Request monitor also receives this card as BackToViewModel.
                    if (Device.Idiom != TargetIdiom.Phone)
                    {
                        parameters.Add("BackToViewModel", this);
                    }
                }
                else if (item.Identifier.Equals("AccountCardInfo") || item.Identifier.Equals("AccountCardSocial") || item.Identifier.Equals("AccountCardFinance") || item.Identifier.Equals("AccountCardMarketing") || item.Identifier.Equals("AccountCardRelations") || item.Identifier.Equals("AccountCardFreeFields") || item.Identifier.Equals("AccountCardRemarks"))
                {
                    // These sections receive the whole account object rather than separate fields.
                    parameters.Add(MonitorParameters.AccountObject, _account);
                }
                else if (item.Identifier.Equals("PersonLinks"))
                {
                    parameters.Add(MonitorParameters.PersonId, _account.PersonId);
                }
                else if (item.Identifier.Equals("Opportunities"))
                {
                    // Unlike Document and Contact, this branch and the two below take the Id from
                    // the loaded account rather than from Parameter.
                    parameters.Add(MonitorParameters.AccountId, _account.Id);
                    parameters.Add(MonitorParameters.AccountName, AccountName);
                }
                else if (item.Identifier.Equals("Reports"))
                {
                    parameters.Add(MonitorParameters.AccountId, _account.Id);
                    parameters.Add(MonitorParameters.IsAccount, true);
                    parameters.Add(MonitorParameters.AccountName, AccountName);
                }
                else if (item.Identifier.Equals("AccountCardNearby"))
				{
					parameters.Add(MonitorParameters.AccountId, _account.Id);
                    parameters.Add(MonitorParameters.AccountTypeDescription, AccountType);
                    parameters.Add(MonitorParameters.AccountName, AccountName);
				}
			}
            return parameters;
        }

        /// <summary>
        /// Sets the flag before cancelling, so the GetData failure path, which may resume after
        /// this, does not navigate back a second time.
        /// </summary>
        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            _loadingCancelled = true;
            _accountRepository.Cancel();
            _navigationService.GoBack();
        }
        #endregion

        #region helpers

        /// <summary>
        /// Gets CRM data
        /// </summary>
        private async void GetData(bool skipGetFromReposity = false)
        {
            // Fetches the account unless skipGetFromReposity is true, in which case the current
            // _account is rebuilt as is. A successful load fills the header, sets monitor
            // visibility, calls BuildCard, adds action buttons, clears IsLoading, loads the image
            // and registers the account as opened. A null account or any exception shows a message
            // and goes back unless loading was cancelled. The method is async void, so callers
            // cannot await it and every error is caught here.
            try
            {
                if (!skipGetFromReposity)
                {
                    _account = await _accountRepository.GetAccount(Parameter);
                }
                if (_account != null)
                {
                    // Once we have the CRM data, build the ViewModel
                    IsDeleteVisible = _account.Actions.Any(a => a.Name.Equals("Delete", StringComparison.OrdinalIgnoreCase));
                    _isEditAllowed = false;
                    IsEditVisible = false;
                    // Editing is allowed on servers below version 268 or when the account lists a
                    // Save action. Even then, it is shown directly only on phones, because tablets
                    // show it per section on a monitor tap.
                    if (_applicationInfo.ServerInfo.ServerVersion < 268 || _account.Actions.Any(a => a.Name.Equals("Save")))
                    {
                        _isEditAllowed = true;
                        IsEditVisible = Device.Idiom == TargetIdiom.Phone;
                    }
                    AccountName = _account.Name;
                    AccountType = AccountTypeHelper.AccountTypeDescriptionFromCode(_account.AccountTypeCode, _account.AccountTypeDescription);
                    StatusDescription = _account.StatusDescription;
                    // Status E or N maps to Yellow, B maps to RedMedium, and every other value
                    // maps to GreenMedium. These resource keys must exist in the application
                    // resources, or the lookup throws and the catch below goes back.
                    if (_account.Status.Equals("E") || _account.Status.Equals("N"))
                    {
                        //sleepend
                        StatusColor = (Color)Application.Current.Resources["Yellow"];
                    }
                    else if (_account.Status.Equals("B"))
                    {
                        //red
                        StatusColor = (Color)Application.Current.Resources["RedMedium"];
                    }
                    else
                    {
                        //atief/conversie
                        StatusColor = (Color)Application.Current.Resources["GreenMedium"];
                    }

                    // The Document monitor is cast to DocumentMonitorItem so its HideAddButton can
                    // be cleared. FirstOrDefault gives null when there is no such monitor.
                    DocumentMonitorItem documentMonitorItem = (DocumentMonitorItem)MonitorItems.FirstOrDefault(x => x.Identifier.Equals("Document"));
                    if (documentMonitorItem != null)
                    {
                        documentMonitorItem.HideAddButton = false;
                    }

                    MonitorItem personLinkedItem = MonitorItems.FirstOrDefault(x => x.Identifier.Equals("PersonLinks"));
                    if (personLinkedItem != null)
                    {
                        // PersonLinks is shown only when the account has a PersonId, which is the
                        // value GetParametersForMonitor passes to it.
                        personLinkedItem.IsHidden = !_account.PersonId.HasValue;
                    }

                    MonitorItem reportMonitorItem = MonitorItems.FirstOrDefault(x => x.Identifier.Equals("Reports"));
                    if (reportMonitorItem != null)
                    {
                        TorveDor.Account.Accounts.Monitor monitor = _account.Monitors.FirstOrDefault(m => m.Name.Equals("Reports"));
                        // A monitor is hidden only when the account lists it and marks it not
                        // visible. If the account has no entry of that name, the item is shown.
                        // The account-side names differ from two identifiers: Document uses
                        // Documents and Request uses Workflow.
                        reportMonitorItem.IsHidden = monitor != null && !monitor.IsVisible;
                    }
                    MonitorItem projectsMonitorItem = MonitorItems.FirstOrDefault(x => x.Identifier.Equals("Projects"));
                    if (projectsMonitorItem != null)
                    {
                        TorveDor.Account.Accounts.Monitor monitor = _account.Monitors.FirstOrDefault(m => m.Name.Equals("Projects"));
                        projectsMonitorItem.IsHidden = monitor != null && !monitor.IsVisible;
                    }
                    MonitorItem monitorItem = MonitorItems.FirstOrDefault(x => x.Identifier.Equals("Document"));
                    if (monitorItem != null)
                    {
                        TorveDor.Account.Accounts.Monitor monitor = _account.Monitors.FirstOrDefault(m => m.Name.Equals("Documents"));
                        monitorItem.IsHidden = monitor != null && !monitor.IsVisible;
                    }
                    monitorItem = MonitorItems.FirstOrDefault(x => x.Identifier.Equals("Request"));
                    if (monitorItem != null)
                    {
                        TorveDor.Account.Accounts.Monitor monitor = _account.Monitors.FirstOrDefault(m => m.Name.Equals("Workflow"));
                        monitorItem.IsHidden = monitor != null && !monitor.IsVisible;
                    }
                    monitorItem = MonitorItems.FirstOrDefault(x => x.Identifier.Equals("Opportunities"));
                    if (monitorItem != null)
                    {
                        TorveDor.Account.Accounts.Monitor monitor = _account.Monitors.FirstOrDefault(m => m.Name.Equals("Opportunities"));
                        monitorItem.IsHidden = monitor != null && !monitor.IsVisible;
                    }

                    var hideMonitorItems = false;
                    // On servers below version 268, the finance, free fields, remarks, marketing
                    // and relations sections are hidden. On newer servers they are set visible
                    // again on each load.
                    if ((_applicationInfo as ICoreApplicationInfo).ServerVersion < 268)
                    {
                        hideMonitorItems = true;
                    }
                    monitorItem = MonitorItems.FirstOrDefault(x => x.Identifier.Equals("AccountCardFinance"));
                    if (monitorItem != null)
                    {
                        monitorItem.IsHidden = hideMonitorItems;
                    }
                    monitorItem = MonitorItems.FirstOrDefault(x => x.Identifier.Equals("AccountCardFreeFields"));
                    if (monitorItem != null)
                    {
                        monitorItem.IsHidden = hideMonitorItems;
                    }
                    monitorItem = MonitorItems.FirstOrDefault(x => x.Identifier.Equals("AccountCardRemarks"));
                    if (monitorItem != null)
                    {
                        monitorItem.IsHidden = hideMonitorItems;
                    }
                    monitorItem = MonitorItems.FirstOrDefault(x => x.Identifier.Equals("AccountCardMarketing"));
                    if (monitorItem != null)
                    {
                        monitorItem.IsHidden = hideMonitorItems;
                    }
                    monitorItem = MonitorItems.FirstOrDefault(x => x.Identifier.Equals("AccountCardRelations"));
                    if (monitorItem != null)
                    {
                        monitorItem.IsHidden = hideMonitorItems;
                    }

                    // Called only after every IsHidden flag above has been set.
                    BuildCard(true);

                    // Configure the functional buttons 
                    var column = 0;
                    // Each added button takes the next column, so columns run from zero without
                    // gaps. Example: a phone number and a website but no email give Call in column
                    // 0 and Website in column 1, leaving column at 2. Call needs either number
                    // plus a device that can dial.
                    if (!string.IsNullOrWhiteSpace(_account.MainContactMobileNumber) || !string.IsNullOrWhiteSpace(_account.PhoneNumber))
                    {
                        if (Messaging.CanMakePhonecall)
                        {
                            ActionButtons.Add(new CardSocialActionButton { Caption = Translator.Translate("6064","Call"), Icon = SvgIconLoader.GetStream(CoreIcons.Phone), Action = CallCommand, Column = column });
                            CallButtonVisible = true;
                            column++;
                        }
                    }
                    IMailClientHandler mailClientHandler = Utilities.GetSelectedMailClient();
                    if (mailClientHandler != null)
                    {
                        // Email needs both a non-blank address and a mail client that reports it
                        // can send.
                        if (!string.IsNullOrWhiteSpace(_account.EmailAddress) && mailClientHandler.CanSendEmail)
                        {
                            ActionButtons.Add(new CardSocialActionButton { Caption = Translator.Translate("39343", "Email"), Icon = SvgIconLoader.GetStream(CoreIcons.Mail), Action = EmailCommand, Column = column });
                            EmailButtonVisible = true;
                            column++;
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(_account.WebAddress))
                    {
                        ActionButtons.Add(new CardSocialActionButton { Caption = Translator.Translate("325", "Website"), Icon = SvgIconLoader.GetStream(CoreIcons.Website), Action = WebsiteCommand, Column = column });
                        WebsiteButtonVisible = true;
                        column++;
                    }
                    // Navigate requires a street. The other address parts alone do not add the
                    // button, even though HandleNavigateCommand would use them.
                    if (!string.IsNullOrEmpty(_account.MainAddressStreet))
                    {
                        ActionButtons.Add(new CardSocialActionButton { Caption = Translator.Translate("43021", "Navigate"), Icon = SvgIconLoader.GetStream(CoreIcons.Navigate), Action = NavigateCommand, Column = column });
                        NavigateButtonVisible = true;
                        column++;
                    }
                    // column now equals the number of buttons added, for example 2 in the case
                    // above.
                    DeterminateActionButtonSize(column);

                    // Card is ready, show the UI
                    IsLoading = false;
                    // When the account image loader returns null, the default image for the
                    // account type code is used instead.
                    Image = await ImageLoader.LoadAccountImageAsync(_account.Id) ?? ImageLoader.DefaultAccountImage(_account.AccountTypeCode);
                    // Register opened record
                    _accountRepository.RegisterAccountOpened(Parameter.ToString());
                }
                else
                {
                    //Account could not be instantiated -> security issue?
                    await Utilities.ShowMessage(Translator.TranslateToDo("The account cannot be retrieved or you do not have the rights to view it."));
                    AnalyticsCore.SendEvent(AnalyticsScreenName, "AccountNotRetrieved");
                    // When loading was cancelled, OnLoadingCancelled has already navigated back.
                    if (!_loadingCancelled)
                    {
                        await _navigationService.GoBack();
                    }
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any failure while fetching or building, including a missing resource or monitor
                // cast, ends here.
                await Utilities.HandleException(ex);
                if (!_loadingCancelled)
                {
                    await _navigationService.GoBack();
                }
            }
        }
        #endregion
    }
}
