/*
 * Backs an opportunity detail card. It fetches the opportunity by the integer Parameter, then its
 * owner, active request, main contact and logged requests, and turns them into bindable labels,
 * flags, dates, images and a history list. LoadOpportunity is the only refresh path: it runs on
 * initialization and again when "OpportunityRefresh" or "WorkflowRefresh" arrives through
 * MessagingCenter, and OnViewDestroyed removes both subscriptions. Commands read the cached
 * _currentOpportunity to open the owner, account, contact, requests, edit and remark screens, to
 * mark the opportunity lost through a popup, or to start a new request prefilled with it. A
 * more-options menu and a history popup are driven by boolean flags, and BuildStatus and
 * BuildHistory decide which of the lost, edit and history entries can be seen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using TorveDor.Opportunity.Cells.CellModels;
using TorveDor.Opportunity.Constants;
using TorveDor.Opportunity.Helpers;
using TorveDor.Opportunity.Models;
using TorveDor.Opportunity.Repositories;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using CyveTix.Synergy.Helpers;
using CyveTix.Synergy.DataModels;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.ViewModels;
using TorveDor.Account.Models.Contacts;
using TorveDor.Employee.Models;
using TorveDor.Employee.Repositories;
using TorveDor.Request.Controls.ViewModels;
using TorveDor.Request.Helpers;
using TorveDor.Request.Interfaces;
using TorveDor.Request.Models;
using TorveDor.Request.ViewModels;
using Xamarin.Forms;

namespace TorveDor.Opportunity.ViewModels
{
    /// <summary>
    /// Every bindable property below follows one pattern: the setter returns early on an equal
    /// value (strings compared ordinally), otherwise it stores the value and calls
    /// OnPropertyChanged, so bindings are notified only on a real change.
    /// </summary>
    public class OpportunityCardViewModel : BaseCardViewModel, IOpportunityCardViewModel
    {
        /// <summary>
        /// The four repositories feed LoadOpportunity and are cancelled together in
        /// OnLoadingCancelled. The opportunity repository is also handed to the lost dialog.
        /// </summary>
        private readonly IOpportunityRepository _opportunityRepository;
        private readonly IEmployeeRepository _employeeRepository;
        private readonly ICRMRequestRepository _requestRepository;
        private readonly IOpportunityContactRepository _contactRepository;
        
        /// <summary>
        /// Stays null until the first fetch in LoadOpportunity completes and is replaced on every
        /// refresh. The commands and GetParametersForMonitor dereference it without a null check,
        /// so they assume a loaded card.
        /// </summary>
        private Models.Opportunity _currentOpportunity;
        /// <summary>
        /// Stays Guid.Empty until a main contact is found. HandleContactCommand skips navigation
        /// while it is Empty, and LoadImages passes it to the contact image loader.
        /// </summary>
        private Guid _contactId;
        /// <summary>
        /// Holds the person ID of the active request's first actor, set by BuildRequest and used
        /// for RequestImage. It stays 0 when no actor was found.
        /// </summary>
        private int _actorResId;
        
        public OpportunityCardViewModel(
            IOpportunityRepository opportunityRepository, 
            INavigationService navigationService, 
            IEmployeeRepository employeeRepository, 
            ICRMRequestRepository requestRepository,
            IApplicationInfo applicationInfo, 
            IOpportunityContactRepository contactRepository) : base(navigationService, applicationInfo)
        {
            _opportunityRepository = opportunityRepository;
            _employeeRepository = employeeRepository;
            _requestRepository = requestRepository;
            _contactRepository = contactRepository;
            // HandleLostCommand uses this name when it reports its analytics event.
            this.AnalyticsScreenName = "OpportunityCard";
            
            // Each command wraps a private handler with no can-execute predicate, so all of them
            // are always executable.
            this.EmployeeCommand = new Command(this.HandleEmployeeCommand);
            this.AccountCommand = new Command(this.HandleAccountCommand);
            this.ContactCommand = new Command(this.HandleContactCommand);
            this.RequestCommand = new Command(this.HandleRequestCommand);
            this.LostCommand = new Command(this.HandleLostCommand);
            this.AddCommand = new Command(this.HandleAddCommand);
            this.EditCommand = new Command(this.HandleEditCommand);
            this.MoreOptionsCommand = new Command(this.HandleMoreOptionsCommand);
            this.HistoryCommand = new Command(this.HandleHistoryCommand);
            this.MoreOptionsCloseCommand = new Command(this.HandleMoreOptionsCloseCommand);
            this.HistoryCloseCommand = new Command(this.HandleHistoryCloseCommand);
            this.RemarksCommand = new Command(this.HandleRemarksCommand);
            // The title starts as the translated "Opportunity". LoadOpportunity replaces it with
            // the description and adds the stage as a subtitle.
            this.Titlebar = new TitlebarViewModel(Translator.Translate("34831", "Opportunity"), "");

            // Reloads the card whenever an IEditOpportunityViewModel sends "OpportunityRefresh",
            // with IsLoading raised for the duration. The trailing null passes no source filter,
            // so a message from any sender of that type is accepted.
            MessagingCenter.Subscribe<IEditOpportunityViewModel>(this, "OpportunityRefresh", async sender =>
            {
                this.IsLoading = true;
                await this.LoadOpportunity();
                this.IsLoading = false;
            }, null);

            // Reloads in the same way when any BaseRequestViewModel sends "WorkflowRefresh".
            MessagingCenter.Subscribe<BaseRequestViewModel>(this, "WorkflowRefresh", async sender =>
            {
                this.IsLoading = true;
                await this.LoadOpportunity();
                this.IsLoading = false;
            }, null);
        }
        
        /// <summary>
        /// Removes both subscriptions. Without this, the subscription callbacks would keep running
        /// LoadOpportunity on this view model after its view is gone.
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
            this.BuildCard(false);
            await this.LoadOpportunity();
            this.IsLoading = false;
        }

        protected override void HandleMonitorTapCommandForTablet(MonitorItem item)
        {
            // On tablets, navigates to the view model type named by the monitor item and passes
            // the item itself as the parameter.
            this._navigationService.NavigateTo(item.ViewModelType, item, null);
        }
		
        /// <summary>
        /// Builds the parameters passed to the monitor screen for a tapped tile. It needs
        /// _currentOpportunity to be loaded. The requests tile gets Guid.Empty for a blank
        /// AccountID; new Guid throws on malformed input.
        /// </summary>
        protected override Dictionary<string, object> GetParametersForMonitor(MonitorItem item)
        {
            // A null Identifier, or an identifier not named below, yields an empty dictionary.
            var parameters = new Dictionary<string, object>();
            if (item.Identifier != null)
            {
                if (item.Identifier.Equals("OpportunityDocuments") || item.Identifier.Equals("OpportunityContacts") ||
                    item.Identifier.Equals("OpportunityRequests"))
                {
                    parameters.Add(MonitorParameters.OpportunityID, this.Parameter);
                    parameters.Add(MonitorParameters.OpportunityDescription, this._currentOpportunity.Description);
                }

                if (item.Identifier.Equals("OpportunityRequests"))
                {
                    parameters.Add(MonitorParameters.AccountName, this._currentOpportunity.AccountName);
                    parameters.Add(MonitorParameters.AccountId, string.IsNullOrWhiteSpace(this._currentOpportunity.AccountID) ? Guid.Empty : new Guid(this._currentOpportunity.AccountID));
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
            this._opportunityRepository.Cancel();
            this._contactRepository.Cancel();
            this._employeeRepository.Cancel();
            this._requestRepository.Cancel();
        }
        
        /// <summary>
        /// Fetches everything first and builds the card afterwards. Any exception other than an
        /// authentication one shows its message and navigates back, while a null opportunity is
        /// reported, broadcast as "OpportunityFailed", and also leads back.
        /// </summary>
        private async Task LoadOpportunity()
        {
            EmployeeItem owner = null;
            TorveDor.Request.Models.Request request = null;
            ContactListItem contact = null;
            List<RequestListItem> historyData = null;
            
            try
            {
                this._currentOpportunity = await this._opportunityRepository.GetOpportunity(this.Parameter);
                
                if (this._currentOpportunity != null)
                {
                    // Runs right after the fetch and before the dependent lookups. Any exception
                    // it throws goes to the catch blocks below.
                    this._opportunityRepository.RegisterOpportunityOpened(this._currentOpportunity.Id);
                    
                    if (!string.IsNullOrWhiteSpace(this._currentOpportunity.Owner))
                    {
                        // int.Parse assumes a numeric Owner. A blank Owner skips the lookup, which
                        // leaves owner null and hides the owner section.
                        owner = await this._employeeRepository.GetEmployee(int.Parse(this._currentOpportunity.Owner));
                    }

                    if (!string.IsNullOrWhiteSpace(this._currentOpportunity.ActiveRequestID))
                    {
                        // new Guid throws on a malformed ActiveRequestID, which ends in the
                        // general catch block.
                        request = await this._requestRepository.GetRequest(new Guid(this._currentOpportunity.ActiveRequestID));
                    }
                    
                    contact = await this._contactRepository.GetMainOpportunityContact(this._currentOpportunity.Id);

                    // This list includes the active request. BuildHistory filters it out again.
                    historyData = await this._requestRepository.GetOpportunityLogRequests(this._currentOpportunity.Id);
                }
            }
            catch (CalvetroAuthenticationException ex)
            {
                // Unlike the general catch, this branch does not return, so execution continues
                // with the null check and the build steps using whatever was fetched before the
                // exception.
                await Utilities.HandleAuthenticationException(ex);
            }
            catch (Exception ex)
            {
                await Utilities.ShowErrorMessage(ex.Message);
                await this._navigationService.GoBack();
                return;
            }

            // Also reached when the authentication branch caught an exception from the first
            // fetch, because _currentOpportunity is null in that case.
            if (this._currentOpportunity == null)
            {
                await Utilities.ShowMessage(
                    Translator.Translate("43415", "Oops someting went wrong") + " " +
                    Translator.Translate("43416", "The request cannot be found."));
                MessagingCenter.Instance.Send<IOpportunityCardViewModel>(this, "OpportunityFailed");
                await this._navigationService.GoBack();
                return;
            }
            
            // The order matters: BuildRequest sets _actorResId before LoadImages reads it, and
            // BuildStatus sets the status flags for this load.
            OpportunityStatus status = GetStatus(this._currentOpportunity);
            
            this.BuildStatus(status);
            this.BuildRequest(status, request);
            this.BuildHistory(historyData);
            this.BuildDates();
            this.LoadImages();

            if (this.Titlebar != null)
            {
                if (!string.IsNullOrEmpty(this._currentOpportunity?.Description))
                {
                    this.Titlebar.Title = this._currentOpportunity.Description;
                }
            }

            // The stage is shown as the title bar's subtitle exactly as stored, without case
            // conversion.
            this.Titlebar?.SetSubTitle(this._currentOpportunity.StageDescription);
            
            // For example, a Currency of "EUR" and a PlannedAmountFC of 1234.5 give "EUR 1234.50",
            // using the current culture's decimal separator.
            this.Amount = this._currentOpportunity.Currency + " " + this._currentOpportunity.PlannedAmountFC.ToString("F2");
            this.Remarks = this._currentOpportunity.Remarks;
            
            if (owner != null)
            {
                this.EmployeeName = owner.Name;
                this.EmployeeVisible = true;
            }
            else
            {
                this.EmployeeVisible = false;
            }
            
            if (!string.IsNullOrWhiteSpace(this._currentOpportunity.AccountID))
            {
                this.AccountName = this._currentOpportunity.AccountName;
                this.AccountVisible = true;
            }
            else
            {
                this.AccountVisible = false;
            }
            
            if (contact != null)
            {
                this.ContactName = contact.FullName;
                
                // A blank or whitespace role falls back to the translated word "Contact".
                if (!string.IsNullOrWhiteSpace(contact.RoleDescription))
                {
                    this.ContactSubTitle = contact.RoleDescription;
                }
                else
                {
                    this.ContactSubTitle = Translator.Translate("19654", "Contact");
                }

                this._contactId = contact.Id;

                this.ContactVisible = true;
            }
            else
            {
                this.ContactVisible = false;
            }
        }

        /// <summary>
        /// Maps DealStatus case-insensitively: "L" gives Lost, "W" gives Won, and anything else,
        /// including null, gives Open.
        /// </summary>
        private static OpportunityStatus GetStatus(Models.Opportunity opportunity)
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
        /// Numbers the logged requests from 1 in repository order, leaving out the active request,
        /// and then reverses the list so the highest number is shown first.
        /// </summary>
        private void BuildHistory(List<RequestListItem> data)
        {
            this.History = new ObservableCollection<OpportunityHistoryCellModel>();
            this.RequestIndex = 1;

            foreach (var requestItem in data)
            {
                // This is an exact, case-sensitive comparison between the Guid's default lowercase
                // hyphenated text and ActiveRequestID.
                if (!requestItem.RequestId.ToString().Equals(this._currentOpportunity.ActiveRequestID))
                {
                    var model = new OpportunityHistoryCellModel(requestItem, this.RequestIndex++);
                    model.IsEnabled = true;
                    model.RequestID = requestItem.RequestId;
                    model.ActionTapped += this.HistoryCellTapped;
                    this.History.Add(model);
                }
            }
            
            // Reverse yields a new sequence. For example, cells numbered 1, 2 and 3 end up as 3,
            // 2, 1.
            this.History = new ObservableCollection<OpportunityHistoryCellModel>(this.History.Reverse());

            // RequestIndex is greater than 1 only when at least one cell was added.
            this.HistoryVisible = RequestIndex > 1;
            // For example, two cells leave RequestIndex at 3, which gives a height of 120.
            this.HistoryHeight = (this.RequestIndex) * 40;
        }

        /// <summary>
        /// Has no await, so it completes synchronously before LoadOpportunity continues. A won or
        /// lost opportunity hides the request section; an open one without a request shows it
        /// disabled; an open one with a request shows it enabled with its actor and status.
        /// </summary>
        private async void BuildRequest(OpportunityStatus status, TorveDor.Request.Models.Request request)
        {
            if (request == null || status == OpportunityStatus.Lost || status == OpportunityStatus.Won)
            {
                this.RequestEnabled = false;

                if (status == OpportunityStatus.Lost || status == OpportunityStatus.Won)
                {
                    this.RequestVisible = false;
                }
                else
                {
                    this.RequestVisible = true;
                }

                return;
            }
            
            this.RequestVisible = true;
            Actor actor = null;
            
            // Person actors take priority over role actors, and only the first one found is used.
            if (request.CurrentStage.PersonActors.Count > 0)
            {
                actor = request.CurrentStage.PersonActors.FirstOrDefault();
            }
            else if (request.CurrentStage.RoleActors.Count > 0)
            {
                actor = request.CurrentStage.RoleActors.FirstOrDefault();
            }

            if (actor != null)
            {
                this.ActorName = actor.Name;
                this._actorResId = actor.PersonId;
            }
            
            // Produces the translated word "action", a colon, a space and the request's
            // StatusDescription.
            this.ActionName = $"{Translator.Translate("10221", "action")}: {request.StatusDescription}";
            this.RequestEnabled = true;
        }
        
        /// <summary>
        /// Checks the date cases in priority order: both dates fill the left and right slots, a
        /// close date alone or a follow-up date alone fills the left slot, and no date sets both
        /// flags to false.
        /// </summary>
        private void BuildDates()
        {
            if (this._currentOpportunity.FollowUpDate != null && this._currentOpportunity.PlannedEndDate != null)
            {
                // "d" is the current culture's short date pattern.
                this.LeftDateLabel = this._currentOpportunity.FollowUpDate.Value.ToString("d") ?? "";
                this.LeftDateIcon = SvgIconLoader.GetStream(GetType(), OpportunityIcons.FollowUpDate);
                this.LeftDateSubLabel = Translator.Translate("13098", "Follow up date");
                this.RightDateLabel = this._currentOpportunity.PlannedEndDate.Value.ToString("d") ?? "";
                this.RightDateIcon = SvgIconLoader.GetStream(GetType(), OpportunityIcons.EndDate);
                this.RightDateSubLabel = Translator.Translate("50914", "Close date");
                this.HasSingleDate = false;
                this.HasTwoDates = true;
            }
            else if (this._currentOpportunity.PlannedEndDate != null)
            {
                this.LeftDateLabel = this._currentOpportunity.PlannedEndDate.Value.ToString("d") ?? "";
                this.LeftDateIcon = SvgIconLoader.GetStream(GetType(), OpportunityIcons.EndDate);
                this.LeftDateSubLabel = Translator.Translate("50914", "Close date");
                this.HasSingleDate = true;
                this.HasTwoDates = false;
            }
            else if (this._currentOpportunity.FollowUpDate != null)
            {
                this.LeftDateLabel = this._currentOpportunity.FollowUpDate.Value.ToString("d") ?? "";
                this.LeftDateIcon = SvgIconLoader.GetStream(GetType(), OpportunityIcons.FollowUpDate);
                this.LeftDateSubLabel = Translator.Translate("13098", "Follow up date");
                this.HasSingleDate = true;
                this.HasTwoDates = false;
            }
            else
            {
                this.HasSingleDate = false;
                this.HasTwoDates = false;
            }
        }
        
        /// <summary>
        /// The lost command is offered only when the opportunity is not already lost and the server
        /// version is above 253.1. Edit is offered only for Open, and the icon, colour and label
        /// are picked per status.
        /// </summary>
        private void BuildStatus(OpportunityStatus status)
        {
            if (status != OpportunityStatus.Lost && this._applicationInfo.ServerInfo.ServerVersion > 253.1)
            {
                this.LostCommandVisible = true;
            }
            else
            {
                this.LostCommandVisible = false;
            }

            this.EditCommandVisible = status == OpportunityStatus.Open;
            
            if (status == OpportunityStatus.Won)
            {
                this.StatusIcon = SvgIconLoader.GetStream(GetType(), OpportunityIcons.OpportunityWon);
                // The colours come from application-level resources by key and are cast to Color.
                this.StatusColor = (Color)Application.Current.Resources["GreenMedium"];
                this.StatusLabel = Translator.Translate("34947", "Won");
            }
            else if (status == OpportunityStatus.Lost)
            {
                this.StatusIcon = SvgIconLoader.GetStream(GetType(), OpportunityIcons.OpportunityLost);
                this.StatusColor = (Color)Application.Current.Resources["RedMedium"];
                this.StatusLabel = Translator.Translate("34948", "Lost");
            }
            else
            {
                this.StatusIcon = SvgIconLoader.GetStream(GetType(), OpportunityIcons.Opportunity);
                // Open opportunities use the "BlueMedium" resource.
                this.StatusColor = (Color)Application.Current.Resources["BlueMedium"];
                this.StatusLabel = Translator.Translate("8878", "Open");
            }
        }

        /// <summary>
        /// Each image is awaited in turn, so a slow account image delays the others. The account
        /// and owner images are skipped when their IDs are blank, while the contact and request
        /// images are always requested with the stored IDs.
        /// </summary>
        private async void LoadImages()
        {
            if (!string.IsNullOrWhiteSpace(this._currentOpportunity.AccountID))
            {
                this.AccountImage = await ImageLoader.LoadAccountImageAsync(Guid.Parse(this._currentOpportunity.AccountID));
            }

            if (!string.IsNullOrWhiteSpace(this._currentOpportunity.Owner))
            {
                this.EmployeeImage = await ImageLoader.LoadEmployeeImageAsync(int.Parse(this._currentOpportunity.Owner));
            }

            this.ContactImage = await ImageLoader.LoadContactImageAsync(this._contactId);
            this.RequestImage = await ImageLoader.LoadEmployeeImageAsync(this._actorResId);
        }
        
        #region properties

        /// <summary>
        /// The integer opportunity ID. LoadOpportunity fetches by it, and GetParametersForMonitor
        /// passes it on as OpportunityID.
        /// </summary>
        public int Parameter
        {
            get { return this._parameter; }
            set
            {
                if (this._parameter == value)
                {
                    return;
                }
                this._parameter = value;
                this.OnPropertyChanged(nameof(Parameter));
            }
        }

		private int _parameter;
        
        /// <summary>
        /// These icon getters load a stream from the SVG loader on every read. The overloads given
        /// GetType() resolve opportunity resources relative to this class.
        /// </summary>
        public Stream OptionsIcon => SvgIconLoader.GetStream(CoreIcons.VerticalDots);
        public Stream PriceIcon => SvgIconLoader.GetStream(this.GetType(), OpportunityIcons.Pricetag);
        public Stream LostIcon => SvgIconLoader.GetStream(this.GetType(), OpportunityIcons.OpportunityLost);
        public Stream EditIcon => SvgIconLoader.GetStream(CoreIcons.Edit);
        public Stream RequestIcon => SvgIconLoader.GetStream(this.GetType(), OpportunityIcons.Request);
        public Stream OverdueIcon => SvgIconLoader.GetStream(this.GetType(), OpportunityIcons.Overdue);
        
        /// <summary>
        /// StatusLabel, StatusColor and StatusIcon are written together, only by BuildStatus.
        /// </summary>
        public string StatusLabel
		{
			get { return this._statusLabel; }
            set
            {
                if (string.Equals(this._statusLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._statusLabel = value;
                this.OnPropertyChanged(nameof(StatusLabel));
            }
        }

		private string _statusLabel;
        
        public Color StatusColor
		{
			get { return this._statusColor; }
            set
            {
                if (this._statusColor == value)
                {
                    return;
                }
                this._statusColor = value;
                this.OnPropertyChanged(nameof(StatusColor));
            }
        }

		private Color _statusColor;
        
        public Stream StatusIcon
		{
			get { return this._statusIcon; }
            set
            {
                if (object.Equals(this._statusIcon, value))
                {
                    return;
                }

                this._statusIcon = value;
                this.OnPropertyChanged(nameof(StatusIcon));
            }
        }

		private Stream _statusIcon;
        
        /// <summary>
        /// Holds the currency code, a space and the planned amount with two decimals, as set in
        /// LoadOpportunity.
        /// </summary>
        public string Amount
		{
			get { return this._amount; }
            set
            {
                if (string.Equals(this._amount, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._amount = value;
                this.OnPropertyChanged(nameof(Amount));
            }
        }

		private string _amount;
        
        /// <summary>
        /// Set to true only when AccountID is non-blank. AccountName is filled only in that case.
        /// </summary>
        public bool AccountVisible
		{
			get { return this._accountVisible; }
            set
            {
                if (this._accountVisible == value)
                {
                    return;
                }
                this._accountVisible = value;
                this.OnPropertyChanged(nameof(AccountVisible));
            }
        }

		private bool _accountVisible;

        public string AccountName
        {
            get { return this._accountName; }
            set
            {
                if (string.Equals(this._accountName, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._accountName = value;
                this.OnPropertyChanged(nameof(AccountName));
            }
        }

		private string _accountName;

        public string AccountSubTitle => Translator.Translate("8", "Account");

        /// <summary>
        /// Set to true only when the owner employee was fetched.
        /// </summary>
        public bool EmployeeVisible
		{
			get { return this._employeeVisible; }
            set
            {
                if (this._employeeVisible == value)
                {
                    return;
                }
                this._employeeVisible = value;
                this.OnPropertyChanged(nameof(EmployeeVisible));
            }
        }

		private bool _employeeVisible;

        public string EmployeeName
        {
            get { return this._employeeName; }
            set
            {
                if (string.Equals(this._employeeName, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._employeeName = value;
                this.OnPropertyChanged(nameof(EmployeeName));
            }
        }

		private string _employeeName;

        public string EmployeeSubTitle => Translator.Translate("398", "Owner");

        /// <summary>
        /// Set to true only when a main contact was returned. The name, subtitle and _contactId are
        /// filled only in that case.
        /// </summary>
        public bool ContactVisible
		{
			get { return this._contactVisible; }
            set
            {
                if (this._contactVisible == value)
                {
                    return;
                }
                this._contactVisible = value;
                this.OnPropertyChanged(nameof(ContactVisible));
            }
        }

		private bool _contactVisible;

        public string ContactName
        {
            get { return this._contactName; }
            set
            {
                if (string.Equals(this._contactName, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._contactName = value;
                this.OnPropertyChanged(nameof(ContactName));
            }
        }

		private string _contactName;

        public string ContactSubTitle
        {
            get { return this._contactSubTitle; }
            set
            {
                if (string.Equals(this._contactSubTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._contactSubTitle = value;
                this.OnPropertyChanged(nameof(ContactSubTitle));
            }
        }

		private string _contactSubTitle;

        public bool PutToLostVisible
		{
			get { return this._putToLostVisible; }
            set
            {
                if (this._putToLostVisible == value)
                {
                    return;
                }
                this._putToLostVisible = value;
                this.OnPropertyChanged(nameof(PutToLostVisible));
            }
        }

		private bool _putToLostVisible;

        /// <summary>
        /// Copied from the opportunity on each load and handed to the remark editor by
        /// HandleRemarksCommand.
        /// </summary>
        public string Remarks
        {
            get { return this._remarks; }
            set
            {
                if (string.Equals(this._remarks, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._remarks = value;
                this.OnPropertyChanged(nameof(Remarks));
            }
        }

		private string _remarks;

        /// <summary>
        /// The Left* and Right* date properties are written only by BuildDates. The Right* ones are
        /// filled only when both dates exist.
        /// </summary>
        public string RightDateSubLabel
        {
            get { return this._rightDateSubLabel; }
            set
            {
                if (string.Equals(this._rightDateSubLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._rightDateSubLabel = value;
                this.OnPropertyChanged(nameof(RightDateSubLabel));
            }
        }

		private string _rightDateSubLabel;

        public Stream RightDateIcon
		{
			get { return this._rightDateIcon; }
            set
            {
                if (object.Equals(this._rightDateIcon, value))
                {
                    return;
                }

                this._rightDateIcon = value;
                this.OnPropertyChanged(nameof(RightDateIcon));
            }
        }

		private Stream _rightDateIcon;

        public string RightDateLabel
        {
            get { return this._rightDateLabel; }
            set
            {
                if (string.Equals(this._rightDateLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._rightDateLabel = value;
                this.OnPropertyChanged(nameof(RightDateLabel));
            }
        }

		private string _rightDateLabel;

        /// <summary>
        /// At most one of HasTwoDates and HasSingleDate is true, and both are false when the
        /// opportunity has no date.
        /// </summary>
        public bool HasTwoDates
		{
			get { return this._hasTwoDates; }
            set
            {
                if (this._hasTwoDates == value)
                {
                    return;
                }
                this._hasTwoDates = value;
                this.OnPropertyChanged(nameof(HasTwoDates));
            }
        }

		private bool _hasTwoDates;

        public bool HasSingleDate
		{
			get { return this._hasSingleDate; }
            set
            {
                if (this._hasSingleDate == value)
                {
                    return;
                }
                this._hasSingleDate = value;
                this.OnPropertyChanged(nameof(HasSingleDate));
            }
        }

		private bool _hasSingleDate;

        public string LeftDateSubLabel
        {
            get { return this._leftDateSubLabel; }
            set
            {
                if (string.Equals(this._leftDateSubLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._leftDateSubLabel = value;
                this.OnPropertyChanged(nameof(LeftDateSubLabel));
            }
        }

		private string _leftDateSubLabel;

        public Stream LeftDateIcon
		{
			get { return this._leftDateIcon; }
            set
            {
                if (object.Equals(this._leftDateIcon, value))
                {
                    return;
                }

                this._leftDateIcon = value;
                this.OnPropertyChanged(nameof(LeftDateIcon));
            }
        }

		private Stream _leftDateIcon;

        public string LeftDateLabel
        {
            get { return this._leftDateLabel; }
            set
            {
                if (string.Equals(this._leftDateLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._leftDateLabel = value;
                this.OnPropertyChanged(nameof(LeftDateLabel));
            }
        }

		private string _leftDateLabel;

        /// <summary>
        /// Taken from the first actor of the active request's current stage. It keeps its previous
        /// value when no actor is found.
        /// </summary>
        public string ActorName
        {
            get { return this._actorName; }
            set
            {
                if (string.Equals(this._actorName, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._actorName = value;
                this.OnPropertyChanged(nameof(ActorName));
            }
        }

		private string _actorName;

        public string ActionName
        {
            get { return this._actionName; }
            set
            {
                if (string.Equals(this._actionName, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._actionName = value;
                this.OnPropertyChanged(nameof(ActionName));
            }
        }

		private string _actionName;

        /// <summary>
        /// True only for an open opportunity with an active request. The lost-dialog success
        /// handler also sets it to false.
        /// </summary>
        public bool RequestEnabled
		{
			get { return this._requestEnabled; }
            set
            {
                if (this._requestEnabled == value)
                {
                    return;
                }
                this._requestEnabled = value;
                this.OnPropertyChanged(nameof(RequestEnabled));
            }
        }

		private bool _requestEnabled;

        /// <summary>
        /// False only for won or lost opportunities.
        /// </summary>
        public bool RequestVisible
		{
			get { return this._requestVisible; }
            set
            {
                if (this._requestVisible == value)
                {
                    return;
                }
                this._requestVisible = value;
                this.OnPropertyChanged(nameof(RequestVisible));
            }
        }

		private bool _requestVisible;

        /// <summary>
        /// Set by BuildStatus. It is false once the opportunity is lost or when the server version
        /// is 253.1 or lower.
        /// </summary>
        public bool LostCommandVisible
		{
			get { return this._lostCommandVisible; }
            set
            {
                if (this._lostCommandVisible == value)
                {
                    return;
                }
                this._lostCommandVisible = value;
                this.OnPropertyChanged(nameof(LostCommandVisible));
            }
        }

		private bool _lostCommandVisible;

        /// <summary>
        /// BuildHistory assigns a new collection twice per call. The setter compares against the
        /// current value through the getter, so each new instance raises a change notification.
        /// </summary>
        public ObservableCollection<OpportunityHistoryCellModel> History
		{
			get { return this._history; }
            set
            {
                if (object.Equals(this.History, value))
                {
                    return;
                }
                this._history = value;
                this.OnPropertyChanged(nameof(History));
            }
        }

		private ObservableCollection<OpportunityHistoryCellModel> _history;

        /// <summary>
        /// True only while the opportunity status is Open.
        /// </summary>
        public bool EditCommandVisible
		{
			get { return this._editCommandVisible; }
            set
            {
                if (this._editCommandVisible == value)
                {
                    return;
                }
                this._editCommandVisible = value;
                this.OnPropertyChanged(nameof(EditCommandVisible));
            }
        }

		private bool _editCommandVisible;

        /// <summary>
        /// Toggled by HandleMoreOptionsCommand. The edit, lost, history and close handlers set it
        /// to false, directly or through the toggle.
        /// </summary>
        public bool MoreOptionsVisible
		{
			get { return this._moreOptionsVisible; }
            set
            {
                if (this._moreOptionsVisible == value)
                {
                    return;
                }
                this._moreOptionsVisible = value;
                this.OnPropertyChanged(nameof(MoreOptionsVisible));
            }
        }

		private bool _moreOptionsVisible;

        /// <summary>
        /// These captions are fixed localized strings and are re-translated on each read.
        /// </summary>
        public string LostLabel => Translator.Translate("34948", "Lost");
        public string EditLabel => Translator.Translate("25319", "Edit");
        public string AmountLabel => Translator.Translate("34821", "Planned Amount");
        public string RemarksLabel => Translator.Translate("228", "Remarks");
        public string AddLabel => Translator.Translate("36666", "New Request");
        public string HistoryLabel => Translator.Translate("34967", "Opportunity History");
        public string MoreLabel => Translator.Translate("4637", "Info");
        
        public TitlebarViewModel Titlebar
        {
            get { return this._titlebar; }
            set
            {
                if (object.Equals(this._titlebar, value))
                {
                    return;
                }

                this._titlebar = value;
                this.OnPropertyChanged(nameof(Titlebar));
            }
        }

        private TitlebarViewModel _titlebar;

        public ImageSource EmployeeImage
		{
			get { return this._employeeImage; }
            set
            {
                if (object.Equals(this._employeeImage, value))
                {
                    return;
                }

                this._employeeImage = value;
                this.OnPropertyChanged(nameof(EmployeeImage));
            }
        }

		private ImageSource _employeeImage;

        public ImageSource ContactImage
		{
			get { return this._contactImage; }
            set
            {
                if (object.Equals(this._contactImage, value))
                {
                    return;
                }

                this._contactImage = value;
                this.OnPropertyChanged(nameof(ContactImage));
            }
        }

		private ImageSource _contactImage;

        public ImageSource AccountImage
		{
			get { return this._accountImage; }
            set
            {
                if (object.Equals(this._accountImage, value))
                {
                    return;
                }

                this._accountImage = value;
                this.OnPropertyChanged(nameof(AccountImage));
            }
        }

		private ImageSource _accountImage;

        public ImageSource RequestImage
		{
			get { return this._requestImage; }
            set
            {
                if (object.Equals(this._requestImage, value))
                {
                    return;
                }

                this._requestImage = value;
                this.OnPropertyChanged(nameof(RequestImage));
            }
        }

		private ImageSource _requestImage;

        /// <summary>
        /// Set by BuildHistory to true only when at least one earlier request was listed.
        /// </summary>
        public bool HistoryVisible
		{
			get { return this._historyVisible; }
            set
            {
                if (this._historyVisible == value)
                {
                    return;
                }
                this._historyVisible = value;
                this.OnPropertyChanged(nameof(HistoryVisible));
            }
        }

		private bool _historyVisible;

        /// <summary>
        /// Set to RequestIndex times 40 by BuildHistory.
        /// </summary>
        public double HistoryHeight
		{
			get { return this._historyHeight; }
            set
            {
                if (this._historyHeight == value)
                {
                    return;
                }
                this._historyHeight = value;
                this.OnPropertyChanged(nameof(HistoryHeight));
            }
        }

		private double _historyHeight;

        /// <summary>
        /// The running number for the next history cell. After BuildHistory it equals the number of
        /// cells plus one.
        /// </summary>
        public int RequestIndex
		{
			get { return this._requestIndex; }
            set
            {
                if (this._requestIndex == value)
                {
                    return;
                }
                this._requestIndex = value;
                this.OnPropertyChanged(nameof(RequestIndex));
            }
        }

		private int _requestIndex;

        /// <summary>
        /// HandleHistoryCommand sets it to true and HandleHistoryCloseCommand sets it back to
        /// false.
        /// </summary>
        public bool HistoryPopupVisible
		{
			get { return this._historyPopupVisible; }
            set
            {
                if (this._historyPopupVisible == value)
                {
                    return;
                }
                this._historyPopupVisible = value;
                this.OnPropertyChanged(nameof(HistoryPopupVisible));
            }
        }

		private bool _historyPopupVisible;
        
        public ICommand RemarksCommand
		{
			get { return this._remarksCommand; }
            set
            {
                if (object.Equals(this._remarksCommand, value))
                {
                    return;
                }

                this._remarksCommand = value;
                this.OnPropertyChanged(nameof(RemarksCommand));
            }
        }

		private ICommand _remarksCommand;

        /// <summary>
        /// Opens the remark editor in ReadOnly mode with the current user's full name, the
        /// translated "Remarks" caption and the current remarks text.
        /// </summary>
        private void HandleRemarksCommand()
        {
            var parameters = new RemarkEditorParameter(this._applicationInfo.UserInfo.FullName,
                this.RemarksLabel, RemarkEditorMode.ReadOnly, false, false, this.Remarks);
            this._navigationService.NavigateTo<IRemarkEditorViewModel>(parameters);
        }
        
        public ICommand EditCommand { get; }
        
        /// <summary>
        /// Closes the options menu first, then passes the whole cached opportunity to the edit
        /// screen. Any "OpportunityRefresh" message from an IEditOpportunityViewModel sender then
        /// reloads this card.
        /// </summary>
        private void HandleEditCommand()
        {
            this.MoreOptionsVisible = false;
            this._navigationService.NavigateTo<IEditOpportunityViewModel>(this._currentOpportunity);
        }

        public ICommand MoreOptionsCommand { get; }

        private void HandleMoreOptionsCommand()
        {
            // This is a toggle, so the same command opens a closed menu and closes an open one.
            this.MoreOptionsVisible = !this.MoreOptionsVisible;
        }

        public ICommand HistoryCommand { get; }

        /// <summary>
        /// Opens the history popup and then flips the menu flag through the toggle, which closes a
        /// menu that was open.
        /// </summary>
        private void HandleHistoryCommand()
        {
            this.HistoryPopupVisible = true;
            this.HandleMoreOptionsCommand();
        }

        public ICommand EmployeeCommand { get; }

        private void HandleEmployeeCommand()
        {
            // Owner must hold a numeric string, because int.Parse throws on a blank or non-numeric
            // value.
            this._navigationService.NavigateToEntity<int>("Resource",
                int.Parse(this._currentOpportunity.Owner));
        }

        public ICommand AccountCommand { get; }

        private void HandleAccountCommand()
        {
            // AccountID must hold a valid GUID string, because Guid.Parse throws on a blank or
            // malformed value.
            this._navigationService.NavigateToEntity<Guid>("Account",
                Guid.Parse(this._currentOpportunity.AccountID));
        }
        
        public ICommand RequestCommand { get; }

        private void HandleRequestCommand()
        {
            var activeRequestId = Guid.Empty;
            // TryParse leaves activeRequestId as Guid.Empty when ActiveRequestID is null, blank or
            // malformed. Navigation then happens only for a real ID.
            Guid.TryParse(this._currentOpportunity.ActiveRequestID, out activeRequestId);
            
            var emptyGuid = Guid.Empty;
            var isEmpty = emptyGuid.Equals(activeRequestId);
            
            if (!isEmpty)
            {
                this._navigationService.NavigateToEntity<Guid>("Request", activeRequestId);
            }
        }
        
        public ICommand ContactCommand { get; }
        
        private void HandleContactCommand()
        {
            // Does nothing until LoadOpportunity has found a main contact and stored its ID.
            if (!Guid.Empty.Equals(this._contactId))
            {
                this._navigationService.NavigateToEntity<Guid>("ContactPerson", this._contactId);
            }
        }
        
        public ICommand LostCommand { get; }

        /// <summary>
        /// Closes the menu and shows a new lost dialog that holds the cached opportunity. The
        /// success handler is attached before the popup is shown, so no success event can be
        /// missed.
        /// </summary>
        private void HandleLostCommand()
        {
            Analytics.SendEvent(AnalyticsScreenName, "LostTapped");
            this.MoreOptionsVisible = false;
            var lostDialog = new OpportunityLostViewModel(this._opportunityRepository, this._applicationInfo,
                this._navigationService);
            
            lostDialog.Parameter = this._currentOpportunity;
            // On success the card updates itself without a reload. BuildStatus(Lost) hides the
            // lost and edit commands and shows the red "Lost" label, the request section is
            // disabled, the "OpportunityFailed" message is broadcast, and the dialog is closed.
            lostDialog.FailedWithSuccess += async (sender, args) =>
            {
                this.BuildStatus(OpportunityStatus.Lost);
                this.RequestEnabled = false;
                MessagingCenter.Instance.Send<IOpportunityCardViewModel>(this, "OpportunityFailed");
                lostDialog.Close(true);
            };
            
            this._navigationService.ShowPopUp<IOpportunityLostViewModel>(lostDialog);
        }
        
        public ICommand MoreOptionsCloseCommand { get; }

        private void HandleMoreOptionsCloseCommand()
        {
            this.MoreOptionsVisible = false;
        }
        
        public ICommand HistoryCloseCommand { get; }

        private void HandleHistoryCloseCommand()
        {
            this.HistoryPopupVisible = false;
        }

        public ICommand AddCommand { get; }
        
        private async void HandleAddCommand()
        {
            // The IsLoading flag doubles as a re-entry guard, so a second tap during the awaited
            // navigation returns at once.
            if (this.IsLoading)
            {
                return;
            }

            this.IsLoading = true;

            // Prefills the new request with this opportunity and its account, if any. new Guid
            // throws on a malformed AccountID.
            var prefillData = new List<object>
            {
                new RequestProperty<int?>
                {
                    Name = "OpportunityID",
                    Value = this._currentOpportunity.Id,
                    DataType = DataType.Integer,
                    BrowserDisplayValue = this._currentOpportunity.Description,
                },

                new RequestProperty<Guid?>
                {
                    Name = "AccountID",
                    Value = string.IsNullOrWhiteSpace(this._currentOpportunity.AccountID) ? (Guid?)null : new Guid(this._currentOpportunity.AccountID),
                    DataType = DataType.Guid,
                    BrowserDisplayValue = this._currentOpportunity.AccountName,
                }
            };

            // Passing this card as BackTo gives the request-type list this view model as its
            // return target.
            await this._navigationService.NavigateTo<IRequestTypeListViewModel>(
                new RequestTypeListParameter()
                {
                    Mode = RequestTypeListMode.Normal, 
                    PrefillData = prefillData, 
                    BackTo = this
                });

            // Clears the guard only after the navigation task has completed.
            this.IsLoading = false;
        }

        /// <summary>
        /// Attached to every history cell by BuildHistory. It opens the request behind the tapped
        /// cell, and any other kind of sender is ignored.
        /// </summary>
        private async void HistoryCellTapped(object sender, EventArgs e)
        {
            if (sender is OpportunityHistoryCellModel cellModel)
            {
                await this._navigationService.NavigateToEntity<Guid>("Request", cellModel.RequestID);
            }
        }

        #endregion
    }
}
