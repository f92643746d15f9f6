/*
 * Backs an opportunity detail card. On initialization it fetches the opportunity by the integer
 * Parameter, then its owner, active request, main contact and logged requests, and turns them into
 * bindable labels, visibility flags, dates, images and a history list. LoadOpportunity is the only
 * refresh path: it runs at start and again whenever an "OpportunityRefresh" or "WorkflowRefresh"
 * message arrives through MessagingCenter, and OnViewDestroyed drops both subscriptions. Commands
 * read the cached _currentOpportunity to open the owner, account, contact, requests, edit and
 * remark screens, or to start a new request prefilled with this opportunity. The constructor
 * builds a title bar with edit and options buttons and an action sheet with Lost, New Request and
 * History entries, which BuildStatus and BuildHistory later show or hide.
 */
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using CyveTix.Interfaces;
using CyveTix.Synergy.Helpers;
using CyveTix.Synergy.Interfaces;
using TorveDor.Account.Interfaces;
using TorveDor.Account.Repositories;
using TorveDor.Account.Views;
using TorveDor.Employee.Interfaces;
using TorveDor.Employee.Repositories;
using TorveDor.Opportunity.Constants;
using TorveDor.Opportunity.Helpers.Enums;
using TorveDor.Opportunity.Models;
using TorveDor.Opportunity.Repositories;
using TorveDor.Request.Controls.ViewModels;
using TorveDor.Request.Helpers;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using TorveDor.Request.Tiles.ViewModels;
using TorveDor.Request.ViewModels;
using Calvetro.Synergy.Cells.CellModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorveDor.Opportunity.ViewModels
{
    /// <summary>
    /// Every bindable setter in this class follows one pattern: it returns early when the new value
    /// equals the stored one, otherwise it stores the value and raises PropertyChanged, so bindings
    /// are notified only on a real change. String properties use the two-argument string.Equals,
    /// which is an ordinal, case-sensitive comparison.
    /// </summary>
    public class OpportunityCardViewModel : CyveTix.Synergy.ViewModels.BaseCardViewModel, IOpportunityCardViewModel
    {
        #region Properties

        /// <summary>
        /// The four repositories feed LoadOpportunity and are all cancelled together in
        /// OnLoadingCancelled. The opportunity repository is also handed to the lost dialog.
        /// </summary>
        private readonly IOpportunityRepository _opportunityRepository;
        private readonly IEmployeeRepository _employeeRepository;
        private readonly IRequestRepository _requestRepository;
        private readonly IContactRepository _contactRepository;

        /// <summary>
        /// Stays null until the first fetch in LoadOpportunity completes and is replaced on every
        /// refresh. The commands and GetParametersForMonitor dereference it without a null check,
        /// so they assume the card has loaded.
        /// </summary>
        private Models.Opportunity _currentOpportunity;
        /// <summary>
        /// Stays Guid.Empty until a main contact is found. HandleContactCommand skips navigation
        /// while it is Empty, and LoadImages passes it to the contact image loader.
        /// </summary>
        private Guid _contactId;
        /// <summary>
        /// Holds the person ID of the active request's first actor, set by BuildRequest. LoadImages
        /// uses it for RequestImage, and it keeps its default of 0 when no actor was ever found.
        /// </summary>
        private int _actorResId;
        /// <summary>
        /// Built once in the constructor. Its entries are addressed by the identifiers "lost",
        /// "newRequest" and "history", and the ShowHideButton calls and MoreOptionsButtonTapped
        /// must use the same strings.
        /// </summary>
        private ActionSheet _moreOptions;
        #endregion

        #region Public Properties

        private int _parameter;

        /// <summary>
        /// The integer opportunity ID. LoadOpportunity fetches by it, and GetParametersForMonitor
        /// passes it on as OpportunityID.
        /// </summary>
        public int Parameter
        {
            get => _parameter;
            set
            {
                if (_parameter == value) return;
                _parameter = value;
                RaisePropertyChanged(nameof(Parameter));
            }
        }

        /// <summary>
        /// PriceIcon is loaded through the overload that takes this type, so the pricetag resource
        /// resolves relative to this class. ChevronIcon uses the core overload without a type.
        /// </summary>
        public Stream PriceIcon => Core.App.Helpers.SvgIconLoader.GetStream(GetType(), OpportunityIcons.Pricetag);
        public Stream ChevronIcon => Core.App.Helpers.SvgIconLoader.GetStream(CoreIcons.ChevronRight);

        private string _stageDescription;
        /// <summary>
        /// LoadOpportunity assigns this value already converted to upper case with the invariant
        /// culture.
        /// </summary>
        public string StageDescription
        {
            get => _stageDescription;
            set
            {
                if (string.Equals(_stageDescription, value)) return;
                _stageDescription = value;
                RaisePropertyChanged(nameof(StageDescription));
            }
        }


        private string _statusLabel;
        /// <summary>
        /// Set only by BuildStatus, together with StatusColor: "Won", "Lost" or "Open" in
        /// translated form.
        /// </summary>
        public string StatusLabel
        {
            get => _statusLabel;
            set
            {
                if (string.Equals(_statusLabel, value)) return;
                _statusLabel = value;
                RaisePropertyChanged(nameof(StatusLabel));
            }
        }

        private Color _statusColor;
        public Color StatusColor
        {
            get => _statusColor;
            set
            {
                if (_statusColor == value) return;
                _statusColor = value;
                RaisePropertyChanged(nameof(StatusColor));
            }
        }

        private string _amount;
        /// <summary>
        /// Holds the currency code, a space and the planned amount with two decimals. For example,
        /// a Currency of "EUR" and a PlannedAmountFC of 1234.5 give "EUR 1234.50", using the
        /// current culture's decimal separator.
        /// </summary>
        public string Amount
        {
            get => _amount;
            set
            {
                if (string.Equals(_amount, value)) return;
                _amount = value;
                RaisePropertyChanged(nameof(Amount));
            }
        }

        private bool _accountVisible;
        /// <summary>
        /// Set to true only when the opportunity has a non-blank AccountID. AccountName is filled
        /// only in that case.
        /// </summary>
        public bool AccountVisible
        {
            get => _accountVisible;
            set
            {
                if (_accountVisible == value) return;
                _accountVisible = value;
                RaisePropertyChanged(nameof(AccountVisible));
            }
        }

        private string _accountName;
        public string AccountName
        {
            get => _accountName;
            set
            {
                if (string.Equals(_accountName, value)) return;
                _accountName = value;
                RaisePropertyChanged(nameof(AccountName));
            }
        }

        /// <summary>
        /// A fixed localized caption shown under the account name. It is not stored, so it is
        /// re-translated on each read.
        /// </summary>
        public string AccountSubTitle => Translator.Translate("8", "Account");
            

        private bool _employeeVisible;
        /// <summary>
        /// Set to true only when the owner employee was actually fetched. A blank Owner or a null
        /// lookup result hides the section.
        /// </summary>
        public bool EmployeeVisible
        {
            get => _employeeVisible;
            set
            {
                if (_employeeVisible == value) return;
                _employeeVisible = value;
                RaisePropertyChanged(nameof(EmployeeVisible));
            }
        }

        private string _employeeName;
        public string EmployeeName
        {
            get => _employeeName;
            set
            {
                if (string.Equals(_employeeName, value)) return;
                _employeeName = value;
                RaisePropertyChanged(nameof(EmployeeName));
            }
        }

        public string EmployeeSubTitle => Translator.Translate("398", "Owner");
        public string HistoryLabel => Translator.Translate("34967", "Opportunity History");

        private bool _contactVisible;
        /// <summary>
        /// Set to true only when GetMainOpportunityContact returned a contact. ContactName,
        /// ContactSubTitle and _contactId are filled only in that case.
        /// </summary>
        public bool ContactVisible
        {
            get => _contactVisible;
            set
            {
                if (_contactVisible == value) return;
                _contactVisible = value;
                RaisePropertyChanged(nameof(ContactVisible));
            }
        }

        private string _contactName;
        public string ContactName
        {
            get => _contactName;
            set
            {
                if (string.Equals(_contactName, value)) return;
                _contactName = value;
                RaisePropertyChanged(nameof(ContactName));
            }
        }

        private string _contactSubTitle;
        /// <summary>
        /// Holds the contact's role description, or the translated word "Contact" when the role is
        /// blank or whitespace.
        /// </summary>
        public string ContactSubTitle
        {
            get => _contactSubTitle;
            set
            {
                if (string.Equals(_contactSubTitle, value)) return;
                _contactSubTitle = value;
                RaisePropertyChanged(nameof(ContactSubTitle));
            }
        }

        private bool _putToLostVisible;
        public bool PutToLostVisible
        {
            get => _putToLostVisible;
            set
            {
                if (_putToLostVisible == value) return;
                _putToLostVisible = value;
                RaisePropertyChanged(nameof(PutToLostVisible));
            }
        }

        private string _remarks;
        /// <summary>
        /// Copied from the opportunity on each load. HandleRemarksCommand hands this text to the
        /// remark editor.
        /// </summary>
        public string Remarks
        {
            get => _remarks;
            set
            {
                if (string.Equals(_remarks, value)) return;
                _remarks = value;
                RaisePropertyChanged(nameof(Remarks));
            }
        }

        private string _rightDateSubLabel;
        /// <summary>
        /// The Left* and Right* date properties are written only by BuildDates. The Right* ones are
        /// filled only when both a follow-up date and a close date exist.
        /// </summary>
        public string RightDateSubLabel
        {
            get => _rightDateSubLabel;
            set
            {
                if (string.Equals(_rightDateSubLabel, value)) return;
                _rightDateSubLabel = value;
                RaisePropertyChanged(nameof(RightDateSubLabel));
            }
        }

        private Stream _rightDateIcon;
        public Stream RightDateIcon
        {
            get => _rightDateIcon;
            set
            {
                if (Equals(_rightDateIcon, value)) return;
                _rightDateIcon = value;
                RaisePropertyChanged(nameof(RightDateIcon));
            }
        }

        private string _rightDateLabel;
        public string RightDateLabel
        {
            get => _rightDateLabel;
            set
            {
                if (string.Equals(_rightDateLabel, value)) return;
                _rightDateLabel = value;
                RaisePropertyChanged(nameof(RightDateLabel));
            }
        }

        private bool _hasTwoDates;
        /// <summary>
        /// BuildDates sets at most one of HasTwoDates and HasSingleDate to true, and sets both to
        /// false when the opportunity has no date at all.
        /// </summary>
        public bool HasTwoDates
        {
            get => _hasTwoDates;
            set
            {
                if (_hasTwoDates == value) return;
                _hasTwoDates = value;
                RaisePropertyChanged(nameof(HasTwoDates));
            }
        }

        private bool _hasSingleDate;
        public bool HasSingleDate
        {
            get => _hasSingleDate;
            set
            {
                if (_hasSingleDate == value) return;
                _hasSingleDate = value;
                RaisePropertyChanged(nameof(HasSingleDate));
            }
        }

        private string _leftDateSubLabel;
        public string LeftDateSubLabel
        {
            get => _leftDateSubLabel;
            set
            {
                if (string.Equals(_leftDateSubLabel, value)) return;
                _leftDateSubLabel = value;
                RaisePropertyChanged(nameof(LeftDateSubLabel));
            }
        }

        private Stream _leftDateIcon;
        public Stream LeftDateIcon
        {
            get => _leftDateIcon;
            set
            {
                if (Equals(_leftDateIcon, value)) return;
                _leftDateIcon = value;
                RaisePropertyChanged(nameof(LeftDateIcon));
            }
        }

        private string _leftDateLabel;
        public string LeftDateLabel
        {
            get => _leftDateLabel;
            set
            {
                if (string.Equals(_leftDateLabel, value)) return;
                _leftDateLabel = value;
                RaisePropertyChanged(nameof(LeftDateLabel));
            }
        }

        private string _actorName;
        /// <summary>
        /// Filled from the first actor of the active request's current stage. It keeps its previous
        /// value when no actor is found.
        /// </summary>
        public string ActorName
        {
            get => _actorName;
            set
            {
                if (string.Equals(_actorName, value)) return;
                _actorName = value;
                RaisePropertyChanged(nameof(ActorName));
            }
        }

        private string _actionName;
        /// <summary>
        /// Holds the translated word "action", a colon, a space and the active request's
        /// StatusDescription.
        /// </summary>
        public string ActionName
        {
            get => _actionName;
            set
            {
                if (string.Equals(_actionName, value)) return;
                _actionName = value;
                RaisePropertyChanged(nameof(ActionName));
            }
        }

        private bool _requestEnabled;
        /// <summary>
        /// True only when there is an active request and the opportunity is still open. The
        /// lost-dialog success handler also sets it to false.
        /// </summary>
        public bool RequestEnabled
        {
            get => _requestEnabled;
            set
            {
                if (_requestEnabled == value) return;
                _requestEnabled = value;
                RaisePropertyChanged(nameof(RequestEnabled));
            }
        }

        private bool _requestVisible;
        /// <summary>
        /// False only for won or lost opportunities. An open opportunity without an active request
        /// still shows the section, but disabled.
        /// </summary>
        public bool RequestVisible
        {
            get => _requestVisible;
            set
            {
                if (_requestVisible == value) return;
                _requestVisible = value;
                RaisePropertyChanged(nameof(RequestVisible));
            }
        }

        private ObservableCollection<OpportunityHistoryCellModel> _history;
        /// <summary>
        /// BuildHistory replaces this collection as a whole, so the setter's change notification
        /// fires instead of per-item collection events.
        /// </summary>
        public ObservableCollection<OpportunityHistoryCellModel> History
        {
            get => _history;
            set
            {
                if (Equals(_history, value)) return;
                _history = value;
                RaisePropertyChanged(nameof(History));
            }
        }

        public string AmountLabel => Translator.Translate("34821", "Planned Amount");
        public string RemarksLabel => Translator.Translate("228", "Remarks");

        private IconLabelButtonViewModel _editButton;
        /// <summary>
        /// BuildStatus shows this button only while the opportunity is open.
        /// </summary>
        public IconLabelButtonViewModel EditButton
        {
            get => _editButton;
            set
            {
                if (Equals(_editButton, value)) return;
                _editButton = value;
                RaisePropertyChanged(nameof(EditButton));
            }
        }

        private IconLabelButtonViewModel _optionsButton;
        public IconLabelButtonViewModel OptionsButton
        {
            get => _optionsButton;
            set
            {
                if (Equals(_optionsButton, value)) return;
                _optionsButton = value;
                RaisePropertyChanged(nameof(OptionsButton));
            }
        }

        private TitlebarViewModel _titlebar;
        /// <summary>
        /// Created in the constructor with the translated "Opportunity" title. LoadOpportunity
        /// later replaces the title with the description when one exists.
        /// </summary>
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

        private ImageSource _employeeImage;
        /// <summary>
        /// The four image properties are filled asynchronously by LoadImages after the rest of the
        /// card has been built.
        /// </summary>
        public ImageSource EmployeeImage
        {
            get => _employeeImage;
            set
            {
                if (Equals(_employeeImage, value)) return;
                _employeeImage = value;
                RaisePropertyChanged(nameof(EmployeeImage));
            }
        }

        private ImageSource _contactImage;
        public ImageSource ContactImage
        {
            get => _contactImage;
            set
            {
                if (Equals(_contactImage, value)) return;
                _contactImage = value;
                RaisePropertyChanged(nameof(ContactImage));
            }
        }

        private ImageSource _accountImage;
        public ImageSource AccountImage
        {
            get => _accountImage;
            set
            {
                if (Equals(_accountImage, value)) return;
                _accountImage = value;
                RaisePropertyChanged(nameof(AccountImage));
            }
        }

        private ImageSource _requestImage;
        public ImageSource RequestImage
        {
            get => _requestImage;
            set
            {
                if (Equals(_requestImage, value)) return;
                _requestImage = value;
                RaisePropertyChanged(nameof(RequestImage));
            }
        }

        private double _historyHeight;
        /// <summary>
        /// Set to RequestIndex times 40 by BuildHistory. For example, three history cells leave
        /// RequestIndex at 4, which gives a height of 160.
        /// </summary>
        public double HistoryHeight
        {
            get => _historyHeight;
            set
            {
                if (_historyHeight == value) return;
                _historyHeight = value;
                RaisePropertyChanged(nameof(HistoryHeight));
            }
        }

        private int _requestIndex;
        /// <summary>
        /// The running number for the next history cell. After BuildHistory it equals the number of
        /// cells plus one, so a value of 1 means the history is empty.
        /// </summary>
        public int RequestIndex
        {
            get => _requestIndex;
            set
            {
                if (_requestIndex == value) return;
                _requestIndex = value;
                RaisePropertyChanged(nameof(RequestIndex));
            }
        }

        private bool _historyPopupVisible;
        /// <summary>
        /// HandleHistoryCommand sets it to true and HandleHistoryCloseCommand sets it back to
        /// false.
        /// </summary>
        public bool HistoryPopupVisible
        {
            get => _historyPopupVisible;
            set
            {
                if (_historyPopupVisible == value) return;
                _historyPopupVisible = value;
                RaisePropertyChanged(nameof(HistoryPopupVisible));
            }
        }

        #endregion

        #region Commands

        private ICommand _remarksCommand;
        public ICommand RemarksCommand
        {
            get => _remarksCommand;
            set
            {
                if (Equals(_remarksCommand, value)) return;
                _remarksCommand = value;
                RaisePropertyChanged(nameof(RemarksCommand));
            }
        }
        /// <summary>
        /// Opens the remark editor in Edit mode with the current user's full name, the translated
        /// "Remarks" caption and the current remarks. The remaining positional arguments are passed
        /// as false or null.
        /// </summary>
        private void HandleRemarksCommand()
        {
            RemarkEditorParameter prm = new RemarkEditorParameter(_applicationInfo.UserInfo.FullName, RemarksLabel, RemarkEditorMode.Edit, false, false, Remarks, false, false, null);
            _navigationService.NavigateTo<IRemarkEditorViewModel>(prm);
        }
        

        public ICommand EditCommand { get; }
        /// <summary>
        /// Passes the whole cached opportunity to the edit screen. Any "OpportunityRefresh" message
        /// from an IEditOpportunityViewModel sender then reloads this card through the
        /// constructor's subscription.
        /// </summary>
        private void HandleEditCommand()
        {
            _navigationService.NavigateTo<IEditOpportunityViewModel>(_currentOpportunity);
        }

        public ICommand MoreOptionsCommand { get; }
        /// <summary>
        /// The null-conditional call does nothing if the action sheet has not been built.
        /// </summary>
        private void HandleMoreOptionsCommand()
        {
            _moreOptions?.Show();
        }

        /// <summary>
        /// Routes an action-sheet tap by the entry identifier registered in the constructor,
        /// compared case-insensitively. An identifier that matches none of the three is ignored.
        /// </summary>
        private void MoreOptionsButtonTapped(string identifier, object arg2, object arg3)
        {
            if ("lost".Equals(identifier, StringComparison.OrdinalIgnoreCase))
                HandleLostCommand();
            else if ("newRequest".Equals(identifier, StringComparison.OrdinalIgnoreCase))
                HandleAddCommand();
            else if ("history".Equals(identifier, StringComparison.OrdinalIgnoreCase))
                HandleHistoryCommand();
        }

        public ICommand HistoryCommand { get; }
        private void HandleHistoryCommand()
        {
            HistoryPopupVisible = true;
        }

        public ICommand EmployeeCommand { get; }
        /// <summary>
        /// Owner must hold a numeric string, because int.Parse throws on a blank or non-numeric
        /// value.
        /// </summary>
        private void HandleEmployeeCommand()
        {
            _navigationService.NavigateToEntity("Resource", int.Parse(_currentOpportunity.Owner));
        }

        public ICommand AccountCommand { get; }
        /// <summary>
        /// AccountID must hold a valid GUID string, because Guid.Parse throws on a blank or
        /// malformed value.
        /// </summary>
        private void HandleAccountCommand()
        {
            _navigationService.NavigateToEntity("Account", Guid.Parse(_currentOpportunity.AccountID));
        }

        public ICommand RequestCommand { get; }
        private void HandleRequestCommand()
        {
            // TryParse leaves requestId as Guid.Empty when ActiveRequestID is null, blank or
            // malformed. Navigation then happens only for a real, non-empty ID.
            Guid requestId = Guid.Empty;
            Guid.TryParse(_currentOpportunity.ActiveRequestID, out requestId);
            if (!Guid.Empty.Equals(requestId))
            {
                _navigationService.NavigateToEntity("Request", requestId);
            }
        }

        public ICommand ContactCommand { get; }
        private void HandleContactCommand()
        {
            // Does nothing until LoadOpportunity has found a main contact and stored its ID.
            if (!Guid.Empty.Equals(_contactId))
            {
                _navigationService.NavigateToEntity("ContactPerson", _contactId);
            }
        }

        public ICommand LostCommand { get; }
        private void HandleLostCommand()
        {
            // Records the tap under AnalyticsScreenName, which the constructor sets to
            // "OpportunityCard".
            AnalyticsCore.SendEvent(AnalyticsScreenName, "LostTapped");

            // A new dialog is built on every tap and given the cached opportunity. Its success
            // handler is attached before the popup is shown, so no success event can be missed.
            var lostDialog = new OpportunityLostViewModel(_opportunityRepository, _applicationInfo, _navigationService);
            lostDialog.Parameter = _currentOpportunity;
            lostDialog.FailedWithSuccess += (async (sender, args) =>
            {
                // On success the card updates itself without a reload. BuildStatus(Lost) hides the
                // lost entry and the edit button and shows the red "Lost" label, the request
                // section is disabled, the "OpportunityFailed" message is broadcast, and the
                // dialog is closed.
                BuildStatus(OpportunityStatus.Lost);
                RequestEnabled = false;
                MessagingCenter.Instance.Send<IOpportunityCardViewModel>(this, "OpportunityFailed");
                lostDialog.Close(true);
            });

            // Only shows the popup. The card's own state changes later, inside the
            // FailedWithSuccess handler above.
            _navigationService.ShowPopUp<IOpportunityLostViewModel>(lostDialog);
        }

        public ICommand HistoryCloseCommand { get; }
        private void HandleHistoryCloseCommand()
        {
            HistoryPopupVisible = false;
        }

        public ICommand AddCommand { get; }
        private async void HandleAddCommand()
        {
            // The IsLoading flag doubles as a re-entry guard. A second tap while the navigation
            // below is still being awaited returns at once.
            if (IsLoading) return;
            IsLoading = true;

            // Prefills the new request with this opportunity's ID (displayed by its description)
            // and its account. A blank AccountID becomes a null account, while a malformed
            // non-blank value makes new Guid throw.
            List<object> prefillData = new List<object>
            {
                new RequestProperty<int?>
                {
                    Name = "OpportunityID",
                    Value = _currentOpportunity.Id,
                    DataType = Core.Synergy.DataModels.DataType.Int,
                    BrowserDisplayValue = _currentOpportunity.Description
                },
                new RequestProperty<Guid?>
                {
                    Name = "AccountID",
                    Value = string.IsNullOrWhiteSpace(_currentOpportunity.AccountID) ? (Guid?)null : new Guid(_currentOpportunity.AccountID),
                    DataType = Core.Synergy.DataModels.DataType.Guid,
                    BrowserDisplayValue = _currentOpportunity.AccountName
                },
            };

            // Passing this card as BackTo gives the request-type list this view model as its
            // return target.
            var nextPageContext = this;
            await _navigationService.NavigateTo<IRequestTypeListViewModel>(
                new RequestTypeListParameter
                {
                    Mode = RequestTypeListMode.Open,
                    PrefillData = prefillData,
                    BackTo = nextPageContext
                });

            // Clears the guard only after the navigation task has completed.
            IsLoading = false;
        }

        /// <summary>
        /// Attached to every history cell by BuildHistory. It opens the request behind the tapped
        /// cell, and any other kind of sender is ignored.
        /// </summary>
        private async void HistoryCellTapped(object sender, EventArgs e)
        {
            if (sender is OpportunityHistoryCellModel historyCell)
            {
                await _navigationService.NavigateToEntity("Request", historyCell.RequestID);
            }
        }
        #endregion

        #region Constructor
        public OpportunityCardViewModel(IOpportunityRepository opportunityRepository,
            INavigationService navigationService,
            IEmployeeRepository employeeRepository,
            IRequestRepository requestRepository,
            IApplicationInfo applicationInfo,
            IContactRepository contactRepository) : base(navigationService, applicationInfo)
        {
            _opportunityRepository = opportunityRepository;
            _employeeRepository = employeeRepository;
            _requestRepository = requestRepository;
            _contactRepository = contactRepository;
            // HandleLostCommand uses this name when it reports its analytics event.
            AnalyticsScreenName = "OpportunityCard";

            // Each command wraps a private handler. None of them is given a can-execute predicate,
            // so all of them are always executable.
            EmployeeCommand = new Command(HandleEmployeeCommand);
            AccountCommand = new Command(HandleAccountCommand);
            ContactCommand = new Command(HandleContactCommand);
            RequestCommand = new Command(HandleRequestCommand);
            LostCommand = new Command(HandleLostCommand);
            AddCommand = new Command(HandleAddCommand);
            EditCommand = new Command(HandleEditCommand);
            MoreOptionsCommand = new Command(HandleMoreOptionsCommand);
            HistoryCommand = new Command(HandleHistoryCommand);
            HistoryCloseCommand = new Command(HandleHistoryCloseCommand);
            RemarksCommand = new Command(HandleRemarksCommand);

            // Both title-bar buttons are icon-only, with empty labels. They must exist before any
            // BuildStatus call, because that method toggles EditButton.
            OptionsButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.VerticalDots), "")
            {
                Command = MoreOptionsCommand
            };

            EditButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Edit), "")
            {
                Command = EditCommand
            };

            // Right buttons are added in this order, edit first and then options.
            Titlebar = new TitlebarViewModel(Translator.Translate("34831", "Opportunity"));
            Titlebar.AddRightButton(EditButton);
            Titlebar.AddRightButton(OptionsButton);

            // Reloads the card whenever an IEditOpportunityViewModel sends "OpportunityRefresh".
            // IsLoading is raised for the duration of the reload.
            MessagingCenter.Subscribe<IEditOpportunityViewModel>(this, "OpportunityRefresh", async (sender) =>
            {
                IsLoading = true;
                await LoadOpportunity();
                IsLoading = false;
            });

            // Reloads the card in the same way when any BaseRequestViewModel sends
            // "WorkflowRefresh".
            MessagingCenter.Subscribe<BaseRequestViewModel>(this, "WorkflowRefresh", async (sender) =>
            {
                
                IsLoading = true;
                await LoadOpportunity();
                IsLoading = false;
            });

            // The three entries are added in this order. BuildStatus and BuildHistory later toggle
            // "lost" and "history", while "newRequest" stays as added.
            _moreOptions = new ActionSheet();
            _moreOptions.AddButton("lost", Translator.Translate("34948", "Lost"), SvgIconLoader.GetStream(GetType(), OpportunityIcons.OpportunityLost));
            _moreOptions.AddButton("newRequest", Translator.Translate("36666", "New Request"), SvgIconLoader.GetStream(GetType(), OpportunityIcons.Request));
            _moreOptions.AddButton("history", Translator.Translate("34967", "Opportunity History"), SvgIconLoader.GetStream(GetType(), OpportunityIcons.Overdue));
            _moreOptions.ButtonTapped = MoreOptionsButtonTapped;
        }
        #endregion

        #region Lifecycle
        /// <summary>
        /// Both message subscriptions are removed here. Without this, the subscription callbacks
        /// would keep running LoadOpportunity on this view model after its view is gone.
        /// </summary>
        public override void OnViewDestroyed()
        {
            base.OnViewDestroyed();

            MessagingCenter.Unsubscribe<IEditOpportunityViewModel>(this, "OpportunityRefresh");
            MessagingCenter.Unsubscribe<BaseRequestViewModel>(this, "WorkflowRefresh");
        }

        /// <summary>
        /// Runs BuildCard(false) from the base class first, then awaits the first load. IsLoading
        /// is cleared only after LoadOpportunity has finished.
        /// </summary>
        protected override async void OnInitialized()
        {
            base.OnInitialized();
            BuildCard(false);
            await LoadOpportunity();
            IsLoading = false;
        }

        #endregion

        #region Cardview

        /// <summary>
        /// On tablets, navigates straight to the view model type named by the tapped monitor item
        /// and passes the item along.
        /// </summary>
        protected override void HandleMonitorTapCommandForTablet(MonitorItem item)
        {
            _navigationService.NavigateTo(item.ViewModelType, item);
        }

        /// <summary>
        /// Returns an empty dictionary for a null Identifier or for any identifier not listed
        /// below.
        /// </summary>
        protected override Dictionary<string, object> GetParametersForMonitor(MonitorItem item)
        {
            var parameters = new Dictionary<string, object>();
            if (item.Identifier != null)
            {
                // Documents, contacts and requests monitors all receive the opportunity ID and
                // description. Contacts and requests monitors also receive the account.
                // _currentOpportunity must already be loaded; a blank AccountID is passed as
                // Guid.Empty.
                if (new[] { "OpportunityDocuments", "OpportunityContacts", "OpportunityRequests" }.Contains(item.Identifier))
                {
                    parameters.Add(MonitorParameters.OpportunityID, Parameter);
                    parameters.Add(MonitorParameters.OpportunityDescription, _currentOpportunity.Description);
                }
                if (new[] { "OpportunityContacts", "OpportunityRequests" }.Contains(item.Identifier))
                {
                    parameters.Add(MonitorParameters.AccountName, _currentOpportunity.AccountName);
                    parameters.Add(MonitorParameters.AccountId, string.IsNullOrWhiteSpace(_currentOpportunity.AccountID) ? Guid.Empty : new Guid(_currentOpportunity.AccountID));
                }
            }

            return parameters;
        }

        /// <summary>
        /// Cancels every repository this card queries, so a cancelled load stops all of the pending
        /// fetches in LoadOpportunity.
        /// </summary>
        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            _opportunityRepository.Cancel();
            _contactRepository.Cancel();
            _employeeRepository.Cancel();
            _requestRepository.Cancel();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Fetches everything first and builds the card afterwards. The order of the Build calls
        /// matters, because BuildStatus, BuildRequest and BuildHistory fill the values and
        /// action-sheet entries that LoadImages and the commands read.
        /// </summary>
        private async Task LoadOpportunity()
        {
            TorveDor.Employee.Models.EmployeeItem owner = null;
            Request.Models.Request request = null;
            TorveDor.Account.Models.Contacts.ContactListItem contact = null;
            List<Request.Models.RequestListItem> historyData = null;

            try
            {
                // Refreshes the cached opportunity on every call. A null result is handled after
                // the try block.
                _currentOpportunity = await _opportunityRepository.GetOpportunity(Parameter);

                if (_currentOpportunity != null)
                {
                    // Runs right after the fetch and before the dependent lookups. If it throws,
                    // the catch block sends the user back.
                    _opportunityRepository.RegisterOpportunityOpened(_currentOpportunity.Id);

                    // int.Parse assumes a numeric Owner, and any parse or lookup exception lands
                    // in the catch below.
                    if (!string.IsNullOrWhiteSpace(_currentOpportunity.Owner))
                        owner = await _employeeRepository.GetEmployee(int.Parse(_currentOpportunity.Owner));

                    // The active request is fetched only when an ID string exists. new Guid throws
                    // on malformed text, which also ends in the catch block.
                    if (!string.IsNullOrWhiteSpace(_currentOpportunity.ActiveRequestID))
                        request = await _requestRepository.GetRequest(new Guid(_currentOpportunity.ActiveRequestID));

                    contact = await _contactRepository.GetMainOpportunityContact(_currentOpportunity.Id);

                    // This list includes the active request. BuildHistory filters it out again.
                    historyData = await _requestRepository.GetOpportunityLogRequests(_currentOpportunity.Id);
                }
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
                // When registering on usage of an opportunity, something goes wrong and we cannot access the opportunity anymore. An opportunity cannot be retrieved either.
                // For this reason we need to go back so the user does not end up on a blank page
                await _navigationService.GoBack();
                // Leaves without building the card, since the user has already been navigated
                // away.
                return;
            }
            // A missing opportunity is reported to the user, broadcast as "OpportunityFailed", and
            // the card navigates back.
            if (_currentOpportunity == null)
            {
                await Utilities.ShowMessage(Translator.Translate("43415", "Oops someting went wrong") + " " + Translator.Translate("43416", "The request cannot be found."));
                MessagingCenter.Instance.Send<IOpportunityCardViewModel>(this, "OpportunityFailed");
                await _navigationService.GoBack();
            }
            else
            {
                // BuildRequest runs before LoadImages, so _actorResId is already set when the
                // request image is requested.
                OpportunityStatus status = GetStatus(_currentOpportunity);
                BuildStatus(status);
                BuildRequest(status, request);
                BuildHistory(historyData);
                BuildDates();
                LoadImages();

                if (Titlebar != null)
                {
                    if(!string.IsNullOrEmpty(_currentOpportunity?.Description))
                        Titlebar.Title = _currentOpportunity.Description;
                }
                // ToUpperInvariant gives the same upper casing whatever the device culture.
                StageDescription = _currentOpportunity.StageDescription.ToUpperInvariant();
                // PlannedAmountFC is formatted with "F2", which always shows two decimal places.
                Amount = _currentOpportunity.Currency + " " + _currentOpportunity.PlannedAmountFC.ToString("F2");
                Remarks = _currentOpportunity.Remarks;

                if (owner != null)
                {
                    EmployeeName = owner.Name;
                    EmployeeVisible = true;
                }
                else
                {
                    EmployeeVisible = false;
                }

                if (!string.IsNullOrWhiteSpace(_currentOpportunity.AccountID))
                {
                    AccountName = _currentOpportunity.AccountName;
                    AccountVisible = true;
                }
                else
                {
                    AccountVisible = false;
                }

                if (contact != null)
                {
                    ContactName = contact.FullName;
                    ContactSubTitle = string.IsNullOrWhiteSpace(contact.RoleDescription) ? Translator.Translate("19654", "Contact") : contact.RoleDescription;
                    _contactId = contact.Id;
                    ContactVisible = true;
                }
                else
                {
                    ContactVisible = false;
                }
            }
        }

        /// <summary>
        /// Maps DealStatus case-insensitively: "L" or "l" gives Lost, "W" or "w" gives Won, and
        /// anything else, including null, gives Open.
        /// </summary>
        private static OpportunityStatus GetStatus(Models.Opportunity opportunity)
        {
            if ("L".Equals(opportunity.DealStatus, StringComparison.OrdinalIgnoreCase))
                return OpportunityStatus.Lost;
            if ("W".Equals(opportunity.DealStatus, StringComparison.OrdinalIgnoreCase))
                return OpportunityStatus.Won;

            return OpportunityStatus.Open;
        }

        /// <summary>
        /// Numbers the logged requests from 1 in the order the repository returned them, skipping
        /// the active request. It then reverses the list, so the highest number comes first.
        /// </summary>
        private void BuildHistory(List<Request.Models.RequestListItem> data)
        {
            History = new ObservableCollection<OpportunityHistoryCellModel>();
            RequestIndex = 1;
            foreach (Request.Models.RequestListItem request in data)
            {
                // This is an exact, case-sensitive text comparison between the Guid's default
                // lowercase hyphenated form and ActiveRequestID.
                if (request.RequestId.ToString().Equals(_currentOpportunity.ActiveRequestID))
                    continue;

                OpportunityHistoryCellModel cellModel = new OpportunityHistoryCellModel(request, RequestIndex++);
                cellModel.IsEnabled = true;
                cellModel.RequestID = request.RequestId;
                cellModel.ActionTapped += HistoryCellTapped;
                History.Add(cellModel);
            }

            // Reverse yields a new sequence. For example, cells numbered 1, 2 and 3 are displayed
            // as 3, 2, 1.
            History = new ObservableCollection<OpportunityHistoryCellModel>(History.Reverse());
            // The history entry is shown only on phones, and only when at least one cell was
            // added.
            _moreOptions?.ShowHideButton("history", RequestIndex > 1 && Device.Idiom.Equals(TargetIdiom.Phone));
            HistoryHeight = RequestIndex * 40;
        }

        /// <summary>
        /// Has no await, so it completes synchronously before LoadOpportunity continues. It has
        /// three outcomes: an active request on an open opportunity is shown and enabled; no
        /// request on an open opportunity is shown but disabled; a won or lost opportunity hides
        /// the section.
        /// </summary>
        private async void BuildRequest(OpportunityStatus status, Request.Models.Request request)
        {
            if (request != null && status != OpportunityStatus.Lost && status != OpportunityStatus.Won)
            {
                RequestVisible = true;

                Actor actor = null;
                // Person actors take priority over role actors, and only the first one found is
                // used.
                if (request.CurrentStage.PersonActors.Count > 0)
                    actor = request.CurrentStage.PersonActors.FirstOrDefault();
                else if (request.CurrentStage.RoleActors.Count > 0)
                    actor = request.CurrentStage.RoleActors.FirstOrDefault();

                if (actor != null)
                {
                    ActorName = actor.Name;
                    _actorResId = actor.PersonId;
                }

                ActionName = Translator.Translate("10221", "action") + ": " + request.StatusDescription;
                RequestEnabled = true;
            }
            else
            {
                RequestEnabled = false;
                if (status == OpportunityStatus.Lost || status == OpportunityStatus.Won)
                {
                    RequestVisible = false;
                }
                else
                {
                    RequestVisible = true;
                }
            }
        }

        /// <summary>
        /// Checks the date cases in priority order and stops at the first match: both dates fill
        /// the left and right slots, a close date alone fills the left slot, a follow-up date alone
        /// fills the left slot, and no date clears both flags.
        /// </summary>
        private void BuildDates()
        {
            if (_currentOpportunity.FollowUpDate != null && _currentOpportunity.PlannedEndDate != null)
            {
                // "d" is the current culture's short date pattern.
                LeftDateLabel = _currentOpportunity.FollowUpDate.Value.ToString("d") ?? "";
                LeftDateIcon = SvgIconLoader.GetStream(GetType(), OpportunityIcons.FollowUpDate);
                LeftDateSubLabel = Translator.Translate("13098", "Follow up date");
                RightDateLabel = _currentOpportunity.PlannedEndDate.Value.ToString("d") ?? "";
                RightDateIcon = SvgIconLoader.GetStream(GetType(), OpportunityIcons.EndDate);
                RightDateSubLabel = Translator.Translate("50914", "Close date");
                HasSingleDate = false;
                HasTwoDates = true;

                return;
            }

            if (_currentOpportunity.PlannedEndDate != null)
            {
                LeftDateLabel = _currentOpportunity.PlannedEndDate.Value.ToString("d") ?? "";
                LeftDateIcon = SvgIconLoader.GetStream(GetType(), OpportunityIcons.EndDate);
                LeftDateSubLabel = Translator.Translate("50914", "Close date");
                HasSingleDate = true;
                HasTwoDates = false;

                return;
            }

            if (_currentOpportunity.FollowUpDate != null)
            {
                LeftDateLabel = _currentOpportunity.FollowUpDate.Value.ToString("d") ?? "";
                LeftDateIcon = SvgIconLoader.GetStream(GetType(), OpportunityIcons.FollowUpDate);
                LeftDateSubLabel = Translator.Translate("13098", "Follow up date");
                HasSingleDate = true;
                HasTwoDates = false;

                return;
            }

            HasSingleDate = false;
            HasTwoDates = false;
        }

        /// <summary>
        /// Shows the lost entry only when the opportunity is not already lost and the server
        /// version is above 253.1. It shows the edit button only for Open, then picks the colour
        /// resource and label: green for Won, red for Lost, yellow otherwise.
        /// </summary>
        private void BuildStatus(OpportunityStatus status)
        {
            if ((status != OpportunityStatus.Lost) && (_applicationInfo.ServerInfo.ServerVersion > 253.1))
            {
                _moreOptions?.ShowHideButton("lost", true);
            }
            else
            {
                _moreOptions?.ShowHideButton("lost", false);
            }

            EditButton?.SetVisible(status == OpportunityStatus.Open);

            if (status == OpportunityStatus.Won)
            {
                // The colours come from application-level resources by key and are cast to Color.
                StatusColor = (Color)Application.Current.Resources["GreenMedium"];
                StatusLabel = Translator.Translate("34947", "Won");
            }
            else if (status == OpportunityStatus.Lost)
            {
                StatusColor = (Color)Application.Current.Resources["RedMedium"];
                StatusLabel = Translator.Translate("34948", "Lost");
            }
            else
            {
                StatusColor = (Color)Application.Current.Resources["Yellow"];
                StatusLabel = Translator.Translate("8878", "Open");
            }
        }

        /// <summary>
        /// Each image is awaited in turn, so a slow account image delays the others. The account
        /// and owner images are skipped when their IDs are blank, while the contact and request
        /// images are always requested with the stored IDs.
        /// </summary>
        private async void LoadImages()
        {
            if (!string.IsNullOrWhiteSpace(_currentOpportunity.AccountID))
                AccountImage = await ImageLoader.LoadAccountImageAsync(Guid.Parse(_currentOpportunity.AccountID), _currentOpportunity.AccountType);
            if (!string.IsNullOrWhiteSpace(_currentOpportunity.Owner))
                EmployeeImage = await ImageLoader.LoadEmployeeImageAsync(int.Parse(_currentOpportunity.Owner));
            ContactImage = await ImageLoader.LoadContactImageAsync(_contactId);
            RequestImage = await ImageLoader.LoadEmployeeImageAsync(_actorResId);
        }
        #endregion



    }
}
