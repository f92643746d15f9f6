/*
 * Shows one opportunity as a card: the integer Parameter picks the opportunity, and
 * LoadOpportunity fetches it along with its owner, active request, main contact and request log,
 * then fills the bindable properties through GetStatus and the Build* helpers. The constructor
 * wires the commands, the title bar buttons and a three-button action sheet, and subscribes to two
 * MessagingCenter refresh messages that rerun the same load on this instance. OnViewDestroyed
 * removes those subscriptions. The fields _currentOpportunity, _contactId and _actorResId are
 * filled during loading and read later by the commands, GetParametersForMonitor and LoadImages.
 * Parameter must therefore be set before OnInitialized, and most commands assume a load has
 * succeeded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using CyveTix.Repositories;
using CyveTix.Synergy.DataModels;
using CyveTix.Synergy.Helpers;
using CyveTix.Synergy.Interfaces;
using TorveDor.Account.Interfaces.Repositories;
using TorveDor.Account.Models.Contacts;
using TorveDor.Employee.Repositories;
using TorveDor.Request.Controls.ViewModels;
using TorveDor.Request.Helpers;
using TorveDor.Request.Interfaces;
using TorveDor.Request.Models;
using TorveDor.Request.ViewModels;
using Calvetro.Synergy.Cells.CellModels;
using Calvetro.Synergy.Constants;
using Calvetro.Synergy.Helpers.Enums;
using Calvetro.Synergy.Interfaces;
using Calvetro.Synergy.Managers;
using Calvetro.Synergy.Models;
using Calvetro.Synergy.OAuth;
using Calvetro.Synergy.Repositories;
using Calvetro.Synergy.Services.Application;
using Calvetro.Synergy.Views.Cells;
using Calvetro.Synergy.Views.Opportunity;
using Xamarin.Forms;
using ScrollView = Xamarin.Forms.ScrollView;
using Command = Xamarin.Forms.Command;
using CyveTix.App.Exceptions;
using Xamarin.CommunityToolkit.ObjectModel;

namespace Calvetro.Synergy.ViewModels
{
    /// <summary>
    /// One instance serves one opportunity id for the life of its view. Refresh messages reload
    /// data into this same instance instead of creating a new one, so every Build* helper must
    /// overwrite the properties it owns.
    /// </summary>
    public class OpportunityCardViewModel : CyveTix.Synergy.ViewModels.BaseCardViewModel, IOpportunityCardViewModel
    {
        private readonly IOpportunityRepository _opportunityRepository;
        private readonly IEmployeeRepository _employeeRepository;
        private readonly ISynergyRequestRepository _requestRepository;
        private readonly ISynergyContactRepository _contactRepository;
        /// <summary>
        /// Replaced at the start of every LoadOpportunity call. It is null before the first fetch
        /// returns and when the repository finds nothing; in that case the card navigates back.
        /// Commands and monitor parameters read it without a null check, so they rely on a
        /// completed, successful load.
        /// </summary>
        private Opportunity _currentOpportunity;

        /// <summary>
        /// Stays Guid.Empty until a main contact is found; HandleContactCommand treats Empty as "no
        /// contact" and does not navigate. It is only assigned when a contact exists, so a reload
        /// that finds no contact leaves the earlier id in place.
        /// </summary>
        private System.Guid _contactId;
        /// <summary>
        /// Person id of the first actor on the active request's current stage, set in BuildRequest.
        /// It stays 0 when there is no such actor, and LoadImages uses it for the request image.
        /// </summary>
        private int _actorResId;

        private int _parameter;

        /// <summary>
        /// Id passed to GetOpportunity and, for some monitor items, forwarded as OpportunityID. The
        /// setter raises PropertyChanged only when the value actually changes.
        /// </summary>
        public int Parameter
        {
            get
            {
                return _parameter;
            }
            set
            {
                if (_parameter != value)
                {
                    _parameter = value;
                    OnPropertyChanged();
                }
            }
        }

        public System.IO.Stream PriceIcon
        {
            get
            {
                // Each read calls SvgIconLoader again; no stream is cached here. This overload
                // also receives GetType(), unlike ChevronIcon below.
                return SvgIconLoader.GetStream(GetType(), SynergyIcons.Pricetag);
            }
        }
        public System.IO.Stream ChevronIcon
        {
            get
            {
                return SvgIconLoader.GetStream(CoreIcons.ChevronRight);
            }
        }

        /// <summary>
        /// The action sheet keys "lost", "newRequest" and "history" must match the strings checked
        /// in MoreOptionsButtonTapped and passed to ShowHideButton in BuildStatus and BuildHistory.
        /// A mismatch silently breaks routing or visibility.
        /// </summary>
        private ActionSheet _moreOptions;

        /// <summary>
        /// Dependencies are kept in fields so that OnLoadingCancelled can cancel each repository
        /// and LoadOpportunity can use them on every refresh.
        /// </summary>
        public OpportunityCardViewModel(
            IOpportunityRepository opportunityRepository,
            INavigationService navigationService,
            IEmployeeRepository employeeRepository,
            ISynergyRequestRepository requestRepository,
            IApplicationInfo applicationInfo,
            ISynergyContactRepository contactRepository)
            : base(navigationService, applicationInfo)
        {
            _opportunityRepository = opportunityRepository;
            _employeeRepository = employeeRepository;
            _requestRepository = requestRepository;
            _contactRepository = contactRepository;

            // Used as the screen name for the "LostTapped" event sent in HandleLostCommand.
            AnalyticsScreenName = "OpportunityCard";

            // Commands must exist before the button view models below are built, because those
            // buttons copy the command reference at construction. Creating the buttons first would
            // give them a null command.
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
      

            // The label is empty, so both title bar buttons show only an icon.
            OptionsButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.VerticalDots), "")
                {Command = MoreOptionsCommand,};
            EditButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Edit), "")
                {Command = EditCommand,};

            // Starts with the translated generic title; LoadOpportunity replaces it with the
            // opportunity description when that is non-empty.
            Titlebar = new TitlebarViewModel(Translator.Translate("34831", "Opportunity"));
            Titlebar.AddRightButton(EditButton);
            Titlebar.AddRightButton(OptionsButton);

            // When the edit screen sends "OpportunityRefresh", the whole card reloads and shows
            // the loading state meanwhile. The null source argument means any sender of that type
            // triggers the reload.
            MessagingCenter.Subscribe<IEditOpportunityViewModel>(this, "OpportunityRefresh", async (sender) =>
            {
                IsLoading = true;
                await LoadOpportunity();

                IsLoading = false;
            }, null);

            // Any BaseRequestViewModel sending "WorkflowRefresh" triggers the same full reload, so
            // the active request and history rows pick up workflow changes.
            MessagingCenter.Subscribe<BaseRequestViewModel>(this, "WorkflowRefresh", async (sender) =>
            {
                IsLoading = true;
                await LoadOpportunity();
                IsLoading = false;
            }, null);
           
            // All three buttons are added up front; afterwards only their visibility changes.
            // BuildStatus toggles "lost" and BuildHistory toggles "history", while "newRequest" is
            // never hidden here.
            _moreOptions = new ActionSheet();
            _moreOptions.AddButton("lost", Translator.Translate("34948", "Lost"),
                SvgIconLoader.GetStream(GetType(), SynergyIcons.OpportunityLost));
            _moreOptions.AddButton("newRequest", Translator.Translate("36666", "New Request"),
                SvgIconLoader.GetStream(GetType(), SynergyIcons.Request));
            _moreOptions.AddButton("history", Translator.Translate("34967", "Opportunity History"),
                SvgIconLoader.GetStream(GetType(), SynergyIcons.Overdue));

            // Routes taps by button key; see MoreOptionsButtonTapped.
            _moreOptions.ButtonTapped = MoreOptionsButtonTapped;
        }

        /// <summary>
        /// Drops both MessagingCenter subscriptions when the view goes away.
        /// </summary>
        public override void OnViewDestroyed()
        {
            base.OnViewDestroyed();

            // The type arguments and message names must match the Subscribe calls in the
            // constructor exactly, otherwise the unsubscription removes nothing.
            MessagingCenter.Unsubscribe<IEditOpportunityViewModel>(this, "OpportunityRefresh");
            MessagingCenter.Unsubscribe<BaseRequestViewModel>(this, "WorkflowRefresh");
        }

        /// <summary>
        /// Runs the first load. IsLoading is cleared here only after LoadOpportunity has finished.
        /// Fetch failures are handled inside LoadOpportunity, which navigates back.
        /// </summary>
        protected override async void OnInitialized()
        {
            base.OnInitialized();

            BuildCard(false);
            await LoadOpportunity();

            IsLoading = false;
        }

        protected override void HandleMonitorTapCommandForTablet(MonitorItem item)
        { 
            // On tablets, a monitor tap opens the item's own view model type and passes the item
            // itself as the parameter.
            _navigationService.NavigateTo(item.ViewModelType, item);
        }

        /// <summary>
        /// Builds the navigation parameters for a monitor item from the loaded opportunity. For
        /// "OpportunityRequests" the result has four entries (id, description, account name,
        /// account id). "OpportunityDocuments" and "OpportunityContacts" get the first two, and any
        /// other or null identifier gets an empty dictionary.
        /// </summary>
        protected override Dictionary<string, object> GetParametersForMonitor(MonitorItem item)
        {
            var data = new Dictionary<string, object>();
            if (item.Identifier != null)
            {
                // Equals on string is ordinal and case-sensitive, so identifiers must match
                // exactly.
                if (item.Identifier.Equals("OpportunityDocuments") || item.Identifier.Equals("OpportunityContacts") || item.Identifier.Equals("OpportunityRequests"))
                {
                    // Passes Parameter, the requested id, rather than _currentOpportunity.Id;
                    // after a successful load both refer to the same opportunity.
                    data.Add(MonitorParameters.OpportunityID, Parameter);
                    data.Add(MonitorParameters.OpportunityDescription, _currentOpportunity.Description);
                }

                if (item.Identifier.Equals("OpportunityRequests"))
                {
                    data.Add(MonitorParameters.AccountName, _currentOpportunity.AccountName);
                    // A blank AccountID is passed as Guid.Empty. The Guid constructor throws on a
                    // malformed value.
                    data.Add(MonitorParameters.AccountId, string.IsNullOrWhiteSpace(_currentOpportunity.AccountID) ? System.Guid.Empty : new System.Guid(_currentOpportunity.AccountID));
                }
            }

            return data;
        }

        public override void OnLoadingCancelled()
        {
            // Cancels all four repositories, because a load may be waiting on any of them.
            base.OnLoadingCancelled();

            _opportunityRepository.Cancel();
            _contactRepository.Cancel();
            _employeeRepository.Cancel();
            _requestRepository.Cancel();
        }


        #region -- Properties --

        /// <summary>
        /// Like every string property in this region, the setter below compares ordinally and
        /// raises PropertyChanged only on a real change. Reloading identical data therefore causes
        /// no view updates.
        /// </summary>
        private string _stageDescription;

        public string StageDescription
        {
            get
            {
                return _stageDescription;
            }
            set
            {
                if (String.Equals(_stageDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                _stageDescription = value;
                OnPropertyChanged();
            }
        }

        private string _statusLabel;

        public string StatusLabel
        {
            get
            {
                return _statusLabel;
            }
            set
            {
                if (string.Equals(_statusLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _statusLabel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set in BuildStatus from the application resources "GreenMedium", "RedMedium" or
        /// "Yellow".
        /// </summary>
        private Color _statusColor;

        public Color StatusColor
        {
            get
            {
                return _statusColor;
            }
            set
            {
                if (_statusColor == value)
                {
                    return;
                }

                _statusColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Filled in LoadOpportunity as currency code, a space, then the planned amount with two
        /// decimals.
        /// </summary>
        private string _amount;

        public string Amount
        {
            get
            {
                return _amount;
            }
            set
            {
                if (string.Equals(_amount, value, StringComparison.Ordinal))
                {
                    return;
                }

                _amount = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True only when the opportunity has a non-blank AccountID. The AccountID check, not the
        /// name, decides visibility.
        /// </summary>
        private bool _accountVisible;

        public bool AccountVisible
        {
            get
            {
                return _accountVisible;
            }
            set
            {
                if (_accountVisible == value)
                {
                    return;
                }

                _accountVisible = value;
                OnPropertyChanged();
            }
        }

        private string _accountName;

        public string AccountName
        {
            get
            {
                return _accountName;
            }
            set
            {
                if (string.Equals(_accountName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _accountName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Translated again on each read; there is no backing field.
        /// </summary>
        public string AccountSubTitle
        {
            get
            {
                return Translator.Translate("8", "Account");
            }
        }

        /// <summary>
        /// True only when the owner employee was found during the last load.
        /// </summary>
        private bool _employeeVisible;

        public bool EmployeeVisible
        {
            get
            {
                return _employeeVisible;
            }
            set
            {
                if (_employeeVisible == value)
                {
                    return;
                }

                _employeeVisible = value;
                OnPropertyChanged();
            }
        }

        private string _employeeName;

        public string EmployeeName
        {
            get
            {
                return _employeeName;
            }
            set
            {
                if (string.Equals(_employeeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _employeeName = value;
                OnPropertyChanged();
            }
        }

        public string EmployeeSubTitle
        {
            get
            {
                return Translator.Translate("398", "Owner");
            }
        }

        public string HistoryLabel
        {
            get
            {
                return Translator.Translate("34967", "Opportunity History");
            }
        }

        private bool _contactVisible;

        public bool ContactVisible
        {
            get
            {
                return _contactVisible;
            }
            set
            {
                if (_contactVisible == value)
                {
                    return;
                }

                _contactVisible = value;
                OnPropertyChanged();
            }
        }

        private string _contactName;

        public string ContactName
        {
            get
            {
                return _contactName;
            }
            set
            {
                if (string.Equals(_contactName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _contactName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds the contact's role description, or the translated "Contact" label when the role is
        /// blank.
        /// </summary>
        private string _contactSubTitle;

        public string ContactSubTitle
        {
            get
            {
                return _contactSubTitle;
            }
            set
            {
                if (string.Equals(_contactSubTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _contactSubTitle = value;
                OnPropertyChanged();
            }
        }

        private bool _putToLostVisible;

        public bool PutToLostVisible
        {
            get
            {
                return _putToLostVisible;
            }
            set
            {
                if (_putToLostVisible == value)
                {
                    return;
                }

                _putToLostVisible = value;
                OnPropertyChanged();
            }
        }

        private string _remarks;

        public string Remarks
        {
            get
            {
                return _remarks;
            }
            set
            {
                if (string.Equals(_remarks, value, StringComparison.Ordinal))
                {
                    return;
                }

                _remarks = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The Right* properties are written only when both dates exist; with one date, only the
        /// Left* properties are set.
        /// </summary>
        private string _rightDateSubLabel;

        public string RightDateSubLabel
        {
            get
            {
                return _rightDateSubLabel;
            }
            set
            {
                if (string.Equals(_rightDateSubLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _rightDateSubLabel = value;
                OnPropertyChanged();
            }
        }

        private Stream _rightDateIcon;

        public Stream RightDateIcon
        {
            get
            {
                return _rightDateIcon;
            }
            set
            {
                if (Equals(_rightDateIcon, value))
                {
                    return;
                }

                _rightDateIcon = value;
                OnPropertyChanged();
            }
        }

        private string _rightDateLabel;

        public string RightDateLabel
        {
            get
            {
                return _rightDateLabel;
            }
            set
            {
                if (string.Equals(_rightDateLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _rightDateLabel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// HasTwoDates and HasSingleDate are never both true. BuildDates sets both to false when
        /// the opportunity has no dates.
        /// </summary>
        private bool _hasTwoDate;

        public bool HasTwoDates
        {
            get
            {
                return _hasTwoDate;
            }
            set
            {
                if (_hasTwoDate == value)
                {
                    return;
                }

                _hasTwoDate = value;
                OnPropertyChanged();
            }
        }

        private bool _hasSingleDate;

        public bool HasSingleDate
        {
            get
            {
                return _hasSingleDate;
            }
            set
            {
                if (_hasSingleDate == value)
                {
                    return;
                }

                _hasSingleDate = value;
                OnPropertyChanged();
            }
        }

        private string _leftDateSubLabel;

        public string LeftDateSubLabel
        {
            get
            {
                return _leftDateSubLabel;
            }
            set
            {
                if (string.Equals(_leftDateSubLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _leftDateSubLabel = value;
                OnPropertyChanged();
            }
        }

        private Stream _leftDateIcon;

        public Stream LeftDateIcon
        {
            get
            {
                return _leftDateIcon;
            }
            set
            {
                if (Equals(_leftDateIcon, value))
                {
                    return;
                }

                _leftDateIcon = value;
                OnPropertyChanged();
            }
        }

        private string _leftDateLabel;

        public string LeftDateLabel
        {
            get
            {
                return _leftDateLabel;
            }
            set
            {
                if (string.Equals(_leftDateLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _leftDateLabel = value;
                OnPropertyChanged();
            }
        }

        private string _actorName;

        public string ActorName
        {
            get
            {
                return _actorName;
            }
            set
            {
                if (string.Equals(_actorName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _actorName = value;
                OnPropertyChanged();
            }
        }

        private string _actionName;

        public string ActionName
        {
            get
            {
                return _actionName;
            }
            set
            {
                if (string.Equals(_actionName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _actionName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Whether the active request row can be tapped. It is false when there is no active
        /// request, when the opportunity is won or lost, and after a successful "lost" dialog.
        /// </summary>
        private bool _requestEnabled;

        public bool RequestEnabled
        {
            get
            {
                return _requestEnabled;
            }
            set
            {
                if (_requestEnabled == value)
                {
                    return;
                }

                _requestEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Hidden only for won or lost opportunities. An open opportunity without an active request
        /// still shows the row, disabled.
        /// </summary>
        private bool _requestVisible;

        public bool RequestVisible
        {
            get
            {
                return _requestVisible;
            }
            set
            {
                if (_requestVisible == value)
                {
                    return;
                }

                _requestVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// BuildHistory assigns a new collection twice per build (first filled, then reversed), so
        /// bound views see two changes. Adding to the old collection would not be noticed by
        /// bindings that already switched to the reversed one.
        /// </summary>
        private ObservableCollection<OpportunityHistoryCellModel> _history;

        public ObservableCollection<OpportunityHistoryCellModel> History
        {
            get
            {
                return _history;
            }
            set
            {
                if (Equals(History, value))
                {
                    return;
                }

                _history = value;
                OnPropertyChanged();
            }
        }

        public string AmountLabel
        {
            get
            {
                return Translator.Translate("34821", "Planned Amount");
            }
        }

        public string RemarksLabel
        {
            get
            {
                return Translator.Translate("228", "Remarks");
            }
        }

        #endregion -- Properties --


        #region -- ViewModels --

        private IconLabelButtonViewModel _editButton;

        public IconLabelButtonViewModel EditButton
        {
            get
            {
                return _editButton;
            }
            set
            {
                if (Equals(_editButton, value))
                {
                    return;
                }

                _editButton = value;
                OnPropertyChanged();
            }
        }

        private IconLabelButtonViewModel _optionsButton;

        public IconLabelButtonViewModel OptionsButton
        {
            get
            {
                return _optionsButton;
            }
            set
            {
                if (Equals(_optionsButton, value))
                {
                    return;
                }

                _optionsButton = value;
                OnPropertyChanged();
            }
        }

        private TitlebarViewModel _titlebar;

        public TitlebarViewModel Titlebar
        {
            get
            {
                return _titlebar;
            }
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

        #endregion --ViewModels--

        #region -- Images --

        private ImageSource _employeeImage;

        public ImageSource EmployeeImage
        {
            get
            {
                return _employeeImage;
            }
            set
            {
                if (Equals(_employeeImage, value))
                {
                    return;
                }

                _employeeImage = value;
                OnPropertyChanged();
            }
        }

        private ImageSource _contactImage;

        public ImageSource ContactImage
        {
            get
            {
                return _contactImage;
            }
            set
            {
                if (Equals(_contactImage, value))
                {
                    return;
                }

                _contactImage = value;
                OnPropertyChanged();
            }
        }

        private ImageSource _accountImage;

        public ImageSource AccountImage
        {
            get
            {
                return _accountImage;
            }
            set
            {
                if (Equals(_accountImage, value))
                {
                    return;
                }

                _accountImage = value;
                OnPropertyChanged();
            }
        }

        private ImageSource _requestImage;

        public ImageSource RequestImage
        {
            get
            {
                return _requestImage;
            }
            set
            {
                if (Equals(_requestImage, value))
                {
                    return;
                }

                _requestImage = value;
                OnPropertyChanged();
            }
        }

        #endregion -- Images --

        #region -- History --

        /// <summary>
        /// Set to RequestIndex * 40 in BuildHistory, so it includes one 40-unit slot beyond the
        /// number of cells.
        /// </summary>
        private double _historyHeight;

        public double HistoryHeight
        {
            get
            {
                return _historyHeight;
            }
            set
            {
                if (_historyHeight == value)
                {
                    return;
                }

                _historyHeight = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Running counter used while numbering history cells. It starts at 1, and after
        /// BuildHistory it equals the cell count plus one.
        /// </summary>
        private int _requestIndex;

        public int RequestIndex
        {
            get
            {
                return _requestIndex;
            }
            set
            {
                if (_requestIndex == value)
                {
                    return;
                }

                _requestIndex = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Shown by HistoryCommand (directly or from the action sheet) and hidden by
        /// HistoryCloseCommand.
        /// </summary>
        private bool _historyPopupVisible;

        public bool HistoryPopupVisible
        {
            get
            {
                return _historyPopupVisible;
            }
            set
            {
                if (_historyPopupVisible == value)
                {
                    return;
                }

                _historyPopupVisible = value;
                OnPropertyChanged();
            }
        }

        #endregion -- History --

        #region -- Commands --

        public ICommand RemarksCommand { get; set; }
        /// <summary>
        /// Opens the remark editor in Edit mode, using the current user's full name, the translated
        /// "Remarks" label and the current remarks. The bool and null arguments are passed
        /// positionally as shown. This method does not handle any result from the editor.
        /// </summary>
        private void HandleRemarksCommand()
        {
            var parameter = new RemarkEditorParameter(
                _applicationInfo.UserInfo.FullName,
                RemarksLabel,
                RemarkEditorMode.Edit,
                false,
                false,
                Remarks,
                false,
                false,
                null);
            _navigationService.NavigateTo<IRemarkEditorViewModel>(parameter);
        }

        public ICommand EditCommand { get; }
        private void HandleEditCommand()
        {
            // Passes the loaded opportunity object itself. The edit screen reports back through
            // the "OpportunityRefresh" message subscribed in the constructor.
            _navigationService.NavigateTo<IEditOpportunityViewModel>(_currentOpportunity);
        }

        public ICommand MoreOptionsCommand { get; }
        private void HandleMoreOptionsCommand()
        {
            _moreOptions?.Show();
        }

        /// <summary>
        /// Keys are compared case-insensitively; an unknown key does nothing, and the two extra
        /// arguments are ignored. Each branch calls the same handler as the matching command, so a
        /// tap from the sheet and a tap on the command behave alike.
        /// </summary>
        private void MoreOptionsButtonTapped(string identifier, object arg2, object arg3)
        {
            if ("lost".Equals(identifier, StringComparison.OrdinalIgnoreCase))
            {
                HandleLostCommand();
            }
            else if ("newRequest".Equals(identifier, StringComparison.OrdinalIgnoreCase))
            {
                HandleAddCommand();
            }
            else if ("history".Equals(identifier, StringComparison.OrdinalIgnoreCase))
            {
                HandleHistoryCommand();
            }
        }

        public ICommand HistoryCommand { get; }
        private void HandleHistoryCommand()
        {
            // On phones, the action sheet offers this only when BuildHistory found at least one
            // earlier request.
            HistoryPopupVisible = true;
        }
        public ICommand EmployeeCommand { get; }
        private void HandleEmployeeCommand()
        {
            // int.Parse throws for a blank or non-numeric Owner. The employee row is visible only
            // when an owner was loaded, which requires a non-blank Owner.
            _navigationService.NavigateToEntity("Resource", int.Parse(_currentOpportunity.Owner));
        }

        public ICommand AccountCommand { get; }
        private void HandleAccountCommand()
        {
            // Guid.Parse throws for a blank AccountID; the account row is shown only when
            // AccountID is non-blank.
            _navigationService.NavigateToEntity("Account", System.Guid.Parse(_currentOpportunity.AccountID));
        }

        public ICommand RequestCommand { get; }
        private void HandleRequestCommand()
        {
            // TryParse leaves requestId as Guid.Empty when ActiveRequestID is null, blank or
            // malformed, so the check below then skips navigation.
            var requestId = System.Guid.Empty;
            System.Guid.TryParse(_currentOpportunity.ActiveRequestID, out requestId);

            var emptyGuid = System.Guid.Empty;
            if (!emptyGuid.Equals(requestId))
            {
                _navigationService.NavigateToEntity("Request", requestId);
            }
        }

        public ICommand ContactCommand { get; }
        private void HandleContactCommand()
        {
            var emptyGuid = System.Guid.Empty;
            // Nothing happens until a main contact has been loaded.
            if (!emptyGuid.Equals(_contactId))
            {
                _navigationService.NavigateToEntity("ContactPerson", _contactId);
            }
        }

        public ICommand LostCommand { get; }
        /// <summary>
        /// Opens the "lost" dialog with a new view model on every call. On success the card updates
        /// locally instead of reloading.
        /// </summary>
        private void HandleLostCommand()
        {
            Analytics.SendEvent(AnalyticsScreenName, "LostTapped");

            var lostDialog = new OpportunityLostViewModel(_opportunityRepository, _applicationInfo, _navigationService);
            lostDialog.Parameter = _currentOpportunity;
            lostDialog.FailedWithSuccess += async (sender, args) =>
            {
                // Hides the lost option and the edit button, and shows the red "Lost" status.
                BuildStatus(OpportunityStatus.Lost);
                RequestEnabled = false;
                // Tells other listeners that this opportunity is no longer open, and disables the
                // request row just before.
                MessagingCenter.Instance.Send<IOpportunityCardViewModel>(this, "OpportunityFailed");
                lostDialog.Close(true);
            };
            _navigationService.ShowPopUp<IOpportunityLostViewModel>(lostDialog);
        }

        public ICommand HistoryCloseCommand { get; }
        private void HandleHistoryCloseCommand()
        {
            HistoryPopupVisible = false;
        }

        public ICommand AddCommand { get; }
        /// <summary>
        /// Starts creating a new request prefilled with this opportunity and its account. The
        /// IsLoading check makes a second tap during this work do nothing.
        /// </summary>
        private async void HandleAddCommand()
        {
            if (IsLoading)
            {
                return;
            }
            IsLoading = true;
            // Prefills the new request with this opportunity and its account, if any. The Guid
            // constructor throws if AccountID is malformed.
            var prefillData = new List<object>
            {
                new RequestProperty<int?>
                {
                    Name = "OpportunityID",
                    Value = _currentOpportunity.Id,
                    DataType = Core.Synergy.DataModels.DataType.Int,
                    BrowserDisplayValue = _currentOpportunity.Description,
                },
                new RequestProperty<System.Guid?>
                {
                    Name = "AccountID",
                    Value = string.IsNullOrWhiteSpace(_currentOpportunity.AccountID) ? (System.Guid?)null : new System.Guid(_currentOpportunity.AccountID),
                    DataType = Core.Synergy.DataModels.DataType.Guid,
                    BrowserDisplayValue = _currentOpportunity.AccountName,
                }
            };
            // BackTo = this lets the request flow return to this card. IsLoading is cleared only
            // after this navigation call completes.
            await _navigationService.NavigateTo<IRequestTypeListViewModel>(new RequestTypeListParameter()
            {
                Mode = RequestTypeListMode.Regular,
                PrefillData = prefillData,
                BackTo = this
            });
            IsLoading = false;
        }

        /// <summary>
        /// History cells raise ActionTapped with themselves as sender; a tap opens that cell's
        /// request.
        /// </summary>
        private async void HistoryCellTapped(object sender, System.EventArgs e)
        {
            if (sender is OpportunityHistoryCellModel model)
            {
                await _navigationService.NavigateToEntity("Request", model.RequestID);
            }
        }

        #endregion -- Commands --
        /// <summary>
        /// Loads in two phases. The first phase fetches everything; any exception there is passed
        /// to Utilities.HandleException and the card goes back without touching its properties. The
        /// second phase fills the properties. The locals start as null on every call, so a reload
        /// without an owner or contact hides those rows again.
        /// </summary>
        private async Task LoadOpportunity()
        {
            TorveDor.Employee.Models.EmployeeItem owner = null;
            TorveDor.Request.Models.Request request = null;
            ContactListItem contact = null;
            List<RequestListItem> historyData = null;
            try
            {
                _currentOpportunity = await _opportunityRepository.GetOpportunity(Parameter);
                if (_currentOpportunity != null)
                {
                    // Called after every successful fetch, including refresh reloads.
                    _opportunityRepository.RegisterOpportunityOpened(_currentOpportunity.Id);

                    if (!string.IsNullOrWhiteSpace(_currentOpportunity.Owner))
                    {
                        // Parsed inside the try block, so a non-numeric Owner ends in the catch
                        // path and navigates back.
                        owner = await _employeeRepository.GetEmployee(int.Parse(_currentOpportunity.Owner));
                    }

                    if (!string.IsNullOrWhiteSpace(_currentOpportunity.ActiveRequestID))
                    {
                        // A malformed ActiveRequestID also throws here and takes the same catch
                        // path.
                        request = await _requestRepository.GetRequest(new System.Guid(_currentOpportunity.ActiveRequestID));
                    }

                    // The contact and the request log are fetched whether or not an owner or
                    // active request exists.
                    contact = await _contactRepository.GetMainOpportunityContact(_currentOpportunity.Id);
                    historyData = await _requestRepository.GetOpportunityLogRequests(_currentOpportunity.Id);
                }
            }
            catch (System.Exception ex)
            {
                await Utilities.HandleException(ex);
                await _navigationService.GoBack();
                return;
            }

            // A null result is not an exception: the user sees a message, listeners receive
            // "OpportunityFailed", and the card goes back.
            if (_currentOpportunity == null)
            {
                await Utilities.ShowMessage($"{Translator.Translate("43415", "Oops someting went wrong")} {Translator.Translate("43416", "The request cannot be found.")}");
                MessagingCenter.Instance.Send<IOpportunityCardViewModel>(this, "OpportunityFailed");
                await _navigationService.GoBack();
                return;
            }

            // The status is derived once and shared: BuildStatus and BuildRequest both branch on
            // it.
            var status = GetStatus(_currentOpportunity);

            BuildStatus(status);
            BuildRequest(status, request);
            BuildHistory(historyData);
            BuildDates();
            // Runs after BuildRequest, which sets _actorResId used for the request image.
            LoadImages();

            // When the description is empty, the title keeps its previous text (the generic label
            // on the first load).
            if (Titlebar != null)
            {
                if (!String.IsNullOrEmpty(_currentOpportunity?.Description))
                {
                    Titlebar.Title = _currentOpportunity.Description;
                }
            }
            // Shown in upper case with invariant rules, for example "proposal" becomes "PROPOSAL".
            StageDescription = _currentOpportunity.StageDescription.ToUpperInvariant();
            // Example: Currency "EUR" and PlannedAmountFC 1234.5 give "EUR 1234.50". The decimal
            // separator follows the current culture.
            Amount = $"{_currentOpportunity.Currency} {_currentOpportunity.PlannedAmountFC.ToString("F2")}";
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
                // A blank role falls back to the translated "Contact" label.
                if (string.IsNullOrWhiteSpace(contact.RoleDescription))
                {
                    ContactSubTitle = Translator.Translate("19654", "Contact");
                }
                else
                {
                    ContactSubTitle = contact.RoleDescription;
                }

                _contactId = contact.Id;
                ContactVisible = true;
            }
            else
            {
                ContactVisible = false;
            }
        }

        /// <summary>
        /// Maps DealStatus case-insensitively: "L" or "l" gives Lost, "W" or "w" gives Won, and
        /// anything else, including null or an empty string, gives Open.
        /// </summary>
        private static OpportunityStatus GetStatus(Opportunity opportunity)
        {
            if ("L".Equals(opportunity.DealStatus, StringComparison.OrdinalIgnoreCase))
            {
                return OpportunityStatus.Lost;
            }

            if ("W".Equals(opportunity.DealStatus, StringComparison.OrdinalIgnoreCase))
            {
                return OpportunityStatus.Won;
            }

            return OpportunityStatus.Open;
        }

        /// <summary>
        /// Rebuilds the history list from the request log, leaving out the active request. Kept
        /// requests are numbered from 1 in log order, and the list is then reversed so the highest
        /// number comes first. Example: a log of three items where one is the active request gives
        /// two cells numbered 1 and 2, displayed as 2 then 1. RequestIndex ends at 3 and
        /// HistoryHeight becomes 120.
        /// </summary>
        private void BuildHistory(List<RequestListItem> data)
        {
            History = new ObservableCollection<OpportunityHistoryCellModel>();
            RequestIndex = 1;
            foreach (var requestListItem in data)
            {
                // Compares the Guid's default string form against ActiveRequestID with ordinal,
                // case-sensitive equality. The active request is excluded only when
                // ActiveRequestID uses that exact lower-case, hyphenated form.
                if (!requestListItem.RequestId.ToString().Equals(_currentOpportunity.ActiveRequestID))
                {
                    var model = new OpportunityHistoryCellModel(requestListItem, RequestIndex++)
                    {
                        IsEnabled = true,
                        RequestID = requestListItem.RequestId,
                    };
                    // A handler is attached to each new cell; earlier cells are dropped together
                    // with the collection they belonged to.
                    model.ActionTapped += HistoryCellTapped;
                    History.Add(model);
                }
            }
            History = new ObservableCollection<OpportunityHistoryCellModel>(History.Reverse());
            // RequestIndex > 1 means at least one cell was added. The action sheet's history entry
            // appears only on phones and only then.
            _moreOptions?.ShowHideButton("history", RequestIndex > 1 && Device.Idiom.Equals(TargetIdiom.Phone));
            HistoryHeight = RequestIndex * 40;
        }

        /// <summary>
        /// Sets up the active request row. For an open opportunity with an active request, the row
        /// is shown and enabled with the actor and action text. Won or lost opportunities hide and
        /// disable it. An open opportunity without an active request shows the row disabled.
        /// </summary>
        private async void BuildRequest(OpportunityStatus status, TorveDor.Request.Models.Request request)
        {
            if (request != null && status != OpportunityStatus.Lost && status != OpportunityStatus.Won)
            {
                RequestVisible = true;
                TorveDor.Request.Models.Actor actor = null;
                // Person actors take precedence over role actors; only the first actor of the
                // chosen list is shown.
                if (request.CurrentStage.PersonActors.Count > 0)
                {
                    actor = request.CurrentStage.PersonActors.FirstOrDefault();
                }
                else if (request.CurrentStage.RoleActors.Count > 0)
                {
                    actor = request.CurrentStage.RoleActors.FirstOrDefault();
                }

                // With no actor, ActorName and _actorResId keep the values from an earlier load.
                if (actor != null)
                {
                    ActorName = actor.Name;
                    _actorResId = actor.PersonId;
                }

                // Example: a StatusDescription of "Approval" gives the translated "action" text
                // followed by ": Approval".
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
        /// Fills the date area. With both dates, the follow-up date goes left and the close date
        /// right. With one date, it goes left, labelled by its kind. With neither, both flags are
        /// cleared and the labels keep their earlier text. Dates use the current culture's short
        /// date pattern "d".
        /// </summary>
        private void BuildDates()
        {
            if (_currentOpportunity.FollowUpDate.HasValue && _currentOpportunity.PlannedEndDate.HasValue)
            {
                LeftDateLabel = _currentOpportunity.FollowUpDate.Value.ToString("d") ?? "";
                LeftDateIcon = SvgIconLoader.GetStream(GetType(), SynergyIcons.FollowUpDate);
                LeftDateSubLabel = Translator.Translate("13098", "Follow up date");
                
                RightDateLabel = _currentOpportunity.PlannedEndDate.Value.ToString("d") ?? "";
                RightDateIcon = SvgIconLoader.GetStream(GetType(), SynergyIcons.EndDate);
                RightDateSubLabel = Translator.Translate("50914", "Close date");

                HasSingleDate = false;
                HasTwoDates = true;
                return;
            }

            if (_currentOpportunity.PlannedEndDate.HasValue)
            {
                LeftDateLabel = _currentOpportunity.PlannedEndDate.Value.ToString("d") ?? "";
                LeftDateIcon = SvgIconLoader.GetStream(GetType(), SynergyIcons.EndDate);
                LeftDateSubLabel = Translator.Translate("50914", "Close date");

                HasSingleDate = true;
                HasTwoDates = false;
                return;
            }

            if (_currentOpportunity.FollowUpDate.HasValue)
            {
                LeftDateLabel = _currentOpportunity.FollowUpDate.Value.ToString("d") ?? "";
                LeftDateIcon = SvgIconLoader.GetStream(GetType(), SynergyIcons.FollowUpDate);
                LeftDateSubLabel = Translator.Translate("13098", "Follow up date");

                HasSingleDate = true;
                HasTwoDates = false;
                return;
            }

            HasSingleDate = false;
            HasTwoDates = false;
        }

        private void BuildStatus(OpportunityStatus status)
        {
            // The lost option is offered for Open and Won opportunities, but only when
            // ServerInfo.ServerVersion is greater than 253.1; otherwise it is hidden.
            if (status != OpportunityStatus.Lost && _applicationInfo.ServerInfo.ServerVersion > 253.1)
            {
                _moreOptions?.ShowHideButton("lost", true);
            }
            else
            {
                _moreOptions?.ShowHideButton("lost", false);
            }

            // Editing is possible only while the opportunity is open.
            EditButton?.SetVisible(status == OpportunityStatus.Open);
            if (status == OpportunityStatus.Won)
            {
                // The resource keys must exist in the application resources: the indexer throws
                // for a missing key, and the cast throws if the value is not a Color.
                StatusColor = (Color) Application.Current.Resources["GreenMedium"];
                StatusLabel = Translator.Translate("34947", "Won");
            }
            else if (status == OpportunityStatus.Lost)
            {
                StatusColor = (Color) Application.Current.Resources["RedMedium"];
                StatusLabel = Translator.Translate("34948", "Lost");
            }
            else
            {
                StatusColor = (Color) Application.Current.Resources["Yellow"];
                StatusLabel = Translator.Translate("8878", "Open");
            }
        }

        /// <summary>
        /// Loads the card images one after another. The account and owner images are requested only
        /// when their ids are non-blank. The contact and request images are always requested, using
        /// Guid.Empty or 0 when no contact or actor was found.
        /// </summary>
        private async void LoadImages()
        {
            if (!string.IsNullOrWhiteSpace(_currentOpportunity.AccountID))
            {
                AccountImage = await ImageLoader.LoadAccountImageAsync(System.Guid.Parse(_currentOpportunity.AccountID), _currentOpportunity.AccountType);
            }
            if (!string.IsNullOrWhiteSpace(_currentOpportunity.Owner))
            {
                EmployeeImage = await ImageLoader.LoadEmployeeImageAsync(int.Parse(_currentOpportunity.Owner));
            }
            ContactImage = await ImageLoader.LoadContactImageAsync(_contactId);
            RequestImage = await ImageLoader.LoadEmployeeImageAsync(_actorResId);
        }
    }
}
