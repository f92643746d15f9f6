/*
 * Shows a compact, read-only card for one hour-entry request and lets the user submit (realize)
 * it. When the card is initialized, it fetches the request by id. It then sorts the request's
 * properties into up to four display cells and a DurationData, sets the submit, status and
 * attachment visibility flags, and redraws the header, titlebar, remarks and attachments.
 * Submitting, from the button or the duration picker, goes through Realize, which calls the
 * hour-entry repository and then navigates back or reloads and broadcasts "refreshlist".
 * MessagingCenter subscriptions reload the card or the list when workflow or edit messages arrive.
 * The TimesheetRequestTypeWeek setting, read once in the constructor, gates editing, duration
 * tapping and submitting.
 */
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Interfaces;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using TorveDor.Request.Controls.ViewModels;
using TorveDor.Request.HourEntry.Controls.CellModels;
using TorveDor.Request.HourEntry.Controls.ViewModels;
using TorveDor.Request.HourEntry.Helpers;
using TorveDor.Request.HourEntry.Models;
using TorveDor.Request.HourEntry.Repositories;
using TorveDor.Request.Helpers;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using TorveDor.Request.ViewModels;
using Xamarin.Forms;
using System.Threading.Tasks;
using CyveTix.App.Models;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Synergy.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using DryIoc;


namespace TorveDor.Request.HourEntry.ViewModels
{
    public partial class HourEntryMiniCardViewModel : CyveTix.App.ViewModels.BaseClasses.BaseViewModel, IHourEntryMiniCardViewModel
    {
        private readonly IHourEntryRepository _hourEntryRepository;
        private readonly IRequestRepository _requestRepository;
        private readonly IApplicationInfo _applicationInfo;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Replaced by a fresh instance on every Refresh and filled by PrepareRequestProperties;
        /// Realize and the duration picker read it afterwards.
        /// </summary>
        private DurationData _durationData;
        /// <summary>
        /// Taken from the loaded request, not from Parameter, so message-driven reloads and Realize
        /// use the last successfully loaded id; Guid.Empty until the first load.
        /// </summary>
        private Guid _requestId;
        /// <summary>
        /// Cleared at the start of each fetch and left null if the fetch fails; HandleEditCommand
        /// hands it to RequestCache.
        /// </summary>
        private TorveDor.Request.Models.Request _request;
        /// <summary>
        /// Remembered so that reloads triggered by messages pass the same flag as the last load.
        /// </summary>
        private bool _isNonProjectHour;
        /// <summary>
        /// Fixed for the lifetime of the view model; it also hides the status label when false.
        /// </summary>
        private bool _allowToRealizeOrEdit;
        /// <summary>
        /// The four cells are rebuilt on every refresh and stay null when the matching property is
        /// missing or empty.
        /// </summary>
        private PSACardDataCellModel _accountCell;
        private PSACardDataCellModel _projectCell;
        private PSACardDataCellModel _activityCell;
        private PSACardDataCellModel _documentCell;
        private Command<PSACardDataCellModel> _itemTappedCommand;
        private HourEntryMiniCardParameter _parameter;
        private HourEntryTitlebarViewModel _titlebarViewModel;
        private IconLabelButtonViewModel _editButtonViewModel;
        private AppointmentHeaderViewModel _header;
        private RemarksBarViewModel _remarksBarViewModel;
        private AttachmentBarViewModel _attachmentBarViewModel;
        private bool _showStatus;
        private bool _showSubmit;
        private bool _areAttachmentsVisible;
        private bool _isEditButtonVisible;
        private ObservableCollection<PSACardDataCellModel> _specialFields;

        public HourEntryMiniCardViewModel(IRequestRepository requestRepository, IApplicationInfo applicationInfo, INavigationService navigationService, IMediaHandler mediaHandler, IHourEntryRepository hourEntryRepository)
        {
            AnalyticsScreenName = "HourEntryMiniCard";

            // True only when the setting's value is null or its string form is empty; any
            // non-empty text makes it false, which hides the edit button and submit and leaves the
            // duration untappable.
            _allowToRealizeOrEdit = applicationInfo.SynergySettings["TimesheetRequestTypeWeek"].Value == null || applicationInfo.SynergySettings["TimesheetRequestTypeWeek"].Value.ToString().Length <= 0;

            _requestRepository = requestRepository;
            _applicationInfo = applicationInfo;
            _navigationService = navigationService;
            _hourEntryRepository = hourEntryRepository;

            ItemTappedCommand = new Command<PSACardDataCellModel>(HandleItemTappedCommand);
            ViewMoreCommand = new Command(HandleViewMoreCommand);
            SubmitCommand = new Command(HandleSubmitCommand);
            EditCommand = new Command(HandleEditCommand);
            Titlebar = new HourEntryTitlebarViewModel();
            // The tap handler is attached only when allowed, so otherwise tapping the duration
            // does nothing here.
            if (_allowToRealizeOrEdit)
            {
                Titlebar.DurationTapped += TitlebarOnDurationTapped;
            }
            Header = new AppointmentHeaderViewModel();
            // The user's full name may be null when UserInfo is null.
            RemarksBar = new RemarksBarViewModel(_applicationInfo.UserInfo?.FullName, requestRepository, navigationService);
            RemarksBar.SetMode(CardMode.View);
            AttachmentBar = new AttachmentBarViewModel(_applicationInfo, requestRepository, navigationService, mediaHandler);
            // Both bars are put in view mode, so remarks and attachments are shown but not edited
            // here.
            AttachmentBar.SetMode(CardMode.View);
            AttachmentBar.UploadFileNamePrefix = Translator.Translate("31617", "Attachment");
            // Assigning Command makes a tap on this button run HandleEditCommand.
            EditButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Edit), Translator.Translate("25319", "Edit"), false, false, false, false, false)
            {
                Command=EditCommand
            };

            // Reloads with ignoreIfNotExists true, so a failed fetch shows no error. Because
            // Refresh is async void, "refreshlist" is sent before the reload finishes.
            MessagingCenter.Subscribe<BaseRequestViewModel>(this, "WorkflowRefresh", sender =>
            {
                Refresh(_requestId, _isNonProjectHour, true);
                MessagingCenter.Instance.Send<IHourEntryMiniCardViewModel>(this, "refreshlist");
            }, null);
            // Only forwards a list refresh; the card itself is not reloaded.
            MessagingCenter.Subscribe<BaseRequestViewModel>(this, "WorkflowRefreshList", sender =>
            {
                MessagingCenter.Instance.Send<IHourEntryMiniCardViewModel>(this, "refreshlist");
            }, null);
            // The request sent with the message is ignored; the card re-fetches by id and shows
            // fetch errors.
            MessagingCenter.Subscribe<BaseRequestViewModel, TorveDor.Request.Models.Request>(this, "RequestEdited", (sender, request) =>
            {
                Refresh(_requestId, _isNonProjectHour, false);
            }, null);
            IsEditButtonVisible = _allowToRealizeOrEdit;
        }

        /// <summary>
        /// Parameter must be set before initialization; without it nothing is loaded until a
        /// message triggers a reload.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            if (Parameter != null)
            {
                Refresh(Parameter.RequestId, Parameter.IsNonProjectHour, false);
            }
        }

        public Command<PSACardDataCellModel> ItemTappedCommand
        {
            get => _itemTappedCommand;
            set
            {
                if (Equals(_itemTappedCommand, value))
                {
                    return;
                }

                _itemTappedCommand = value;
                OnPropertyChanged();
            }
        }

        private void HandleItemTappedCommand(PSACardDataCellModel cell)
        {
            // A null cell, or one whose entity type cannot be navigated to, is ignored. The cell's
            // Parameter is passed on: the account Guid for the account cell, the raw value for
            // project and document, and null for activity.
            if (cell != null && NavigationService.CanNavigateToEntity(cell.EntityType))
            {
                _navigationService.NavigateToEntity<object>(cell.EntityType, cell.Parameter);
            }
        }

        public ICommand SubmitCommand { get; }

        private void HandleSubmitCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "RealizeTapped");
            Realize();
        }

        public ICommand ViewMoreCommand { get; }

        private async void HandleViewMoreCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ViewMoreTapped");
            // The loader is resolved by the "HourEntry" key on every tap; if it yields no view
            // model type, nothing is opened.
            var loader = IoC.Container.Resolve<IEntityLoader<Guid>>("HourEntry");

            var vmType = await loader.LoadEntityCard(_requestId, "HourEntry");
            if (vmType != null)
            {
                var pageParameter = new RequestNavigationParameter(_requestId, CardMode.View);
                await _navigationService.NavigateTo(vmType, pageParameter);
            }
        }

        public ICommand EditCommand { get; }

        private void HandleEditCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "EditTapped");
            // The currently loaded request is cached before navigating so the edit card can reuse
            // it. It is null if the last fetch failed.
            RequestCache.SetRequest(_request);
            _navigationService.NavigateTo<IRequestCardEditViewModel>(new RequestNavigationParameter(_requestId, CardMode.Edit));
        }

        private void TitlebarOnDurationTapped(object sender, System.EventArgs e)
        {
            // Cast to the concrete type to reach DoneTapped and Close; a new picker is resolved on
            // every tap.
            var vm = IoC.Container.Resolve<IDurationPickerViewModel>() as DurationPickerViewModel;
            // Realize is async void, so the picker closes without waiting for the submission to
            // finish.
            vm.DoneTapped += (sender2, newDuration) =>
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "RealizedFromDurationPicker");
                Realize(newDuration);
                vm.Close(true);
            };
            // Before a load, or without a DurationInHour property, the picker starts at zero.
            _navigationService.ShowFlyout<IDurationPickerViewModel>(vm, _durationData?.DurationPlanned?.Value);
            AnalyticsCore.SendEvent(AnalyticsScreenName, "DurationTapped");
        }

        /// <summary>
        /// Each label is translated on every read, with the given text as the fallback.
        /// </summary>
        public string ShowDetailsText
        {
            get { return Translator.Translate("34372", "Show details"); }
        }

        public string SubmitLabel => Translator.Translate("807", "Submit");

        public string StatusLabel => Translator.Translate("52077", "Submitted");

        public string RefreshLabel => Translator.Translate("8746", "Refresh");

        /// <summary>
        /// Read at initialization for the request id and non-project flag, and in Realize for
        /// BackTo.
        /// </summary>
        public HourEntryMiniCardParameter Parameter
        {
            get => _parameter;
            set
            {
                if (Equals(_parameter, value))
                {
                    return;
                }

                _parameter = value;
                OnPropertyChanged();
            }
        }

        public HourEntryTitlebarViewModel Titlebar
        {
            get => this._titlebarViewModel;
            private set
            {
                if (object.Equals(this._titlebarViewModel, value))
                {
                    return;
                }

                this._titlebarViewModel = value;
                OnPropertyChanged();
            }
        }

        public IconLabelButtonViewModel EditButton
        {
            get => this._editButtonViewModel;
            set
            {
                if (object.Equals(this._editButtonViewModel, value))
                {
                    return;
                }

                this._editButtonViewModel = value;
                OnPropertyChanged();
            }
        }

        public AppointmentHeaderViewModel Header
        {
            get => _header;
            private set
            {
                if (Equals(_header, value))
                {
                    return;
                }

                _header = value;
                OnPropertyChanged();
            }
        }

        public RemarksBarViewModel RemarksBar
        {
            get => _remarksBarViewModel;
            private set
            {
                if (Equals(_remarksBarViewModel, value))
                {
                    return;
                }

                _remarksBarViewModel = value;
                OnPropertyChanged();
            }
        }

        public AttachmentBarViewModel AttachmentBar
        {
            get => _attachmentBarViewModel;
            private set
            {
                if (Equals(_attachmentBarViewModel, value))
                {
                    return;
                }

                _attachmentBarViewModel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// IsStatusVisible and IsSubmitVisible are set only by BuildProjectHourCard; equal values
        /// raise no change notification.
        /// </summary>
        public bool IsStatusVisible
        {
            get => _showStatus;
            set
            {
                if (_showStatus == value)
                {
                    return;
                }

                _showStatus = value;
                OnPropertyChanged();
            }
        }
        public bool IsSubmitVisible
        {
            get => _showSubmit;
            set
            {
                if (_showSubmit == value)
                {
                    return;
                }

                _showSubmit = value;
                OnPropertyChanged();
            }
        }

        public bool AreAttachmentsVisible
        {
            get => _areAttachmentsVisible;
            set
            {
                if (_areAttachmentsVisible == value)
                {
                    return;
                }

                _areAttachmentsVisible = value;
                OnPropertyChanged();
            }
        }

        public bool IsEditButtonVisible
        {
            get => _isEditButtonVisible;
            set
            {
                if (_isEditButtonVisible == value)
                {
                    return;
                }

                _isEditButtonVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each refresh assigns a new empty collection before adding cells, so bindings first see
        /// the replacement and then the individual adds.
        /// </summary>
        public ObservableCollection<PSACardDataCellModel> SpecialFields
        {
            get => _specialFields;
            set
            {
                if (object.Equals(_specialFields, value))
                {
                    return;
                }

                _specialFields = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Async void, so callers cannot await it. An authentication failure is passed to the
        /// shared handler; other errors are shown unless ignoreIfNotExists is set. Either failure
        /// stops with IsLoading false, and success hands over to the other overload, which clears
        /// IsLoading when done.
        /// </summary>
        private async void Refresh(Guid requestId, bool nonProjectHour, bool ignoreIfNotExists = false)
        {
            IsLoading = true;

            // Cleared first so that a failed fetch leaves no stale request for the edit command.
            _request = null;
            try
            {
                _request = await _requestRepository.GetRequest(requestId);
            }
            catch (CalvetroAuthenticationException calvetro)
            {
                await Utilities.HandleAuthenticationException(calvetro);
                IsLoading = false;
                return;
            }
            catch (Exception e)
            {
                if (!ignoreIfNotExists)
                {
                    await Utilities.ShowErrorMessage(e.Message);
                }
                IsLoading = false;
                return;
            }

            Refresh(_request, nonProjectHour);
        }

        /// <summary>
        /// Resets cells and duration data before reading properties, so values from a previous
        /// request cannot carry over. Cells are added only after the await, always in the order
        /// Account, Project, Activity, Document, whatever order the properties arrive in.
        /// </summary>
        private async void Refresh(TorveDor.Request.Models.Request request, bool nonProjectHour)
        {
            IsLoading = true;

            RemarksBar.RedrawRemarks(request, CardMode.View);
            AttachmentBar.RedrawAttachments(request, CardMode.View);
            _requestId = request.RequestId;
            _isNonProjectHour = nonProjectHour;

            _accountCell = _projectCell = _activityCell = _documentCell = null;
            _durationData = new DurationData();
            SpecialFields = new ObservableCollection<PSACardDataCellModel>();

            // Combinations: if both canSubmit and the setting allow it, submit is shown and status
            // hidden; if the setting forbids it, both are hidden; if allowed but not submittable,
            // only status is shown.
            var canSubmit = PSAHelpers.CanSubmit(request);
            BuildProjectHourCard(canSubmit && _allowToRealizeOrEdit);

            await PrepareRequestProperties(request.RequestProperties, false);
            if (_accountCell != null)
            {
                SpecialFields.Add(_accountCell);
            }

            if (_projectCell != null)
            {
                SpecialFields.Add(_projectCell);
            }

            if (_activityCell != null)
            {
                SpecialFields.Add(_activityCell);
            }

            if (_documentCell != null)
            {
                SpecialFields.Add(_documentCell);
            }

            // Start and end dates come from SetPeriod, which ran at the end of
            // PrepareRequestProperties.
            Header.Redraw(_durationData.StartDate, _durationData.EndDate);
            Titlebar.Refresh(request, _allowToRealizeOrEdit, _durationData);
            
            IsLoading = false;
        }

        /// <summary>
        /// Attachments are made visible for every request.
        /// </summary>
        private void BuildProjectHourCard(bool canSubmit)
        {
            AreAttachmentsVisible = true;

            if (canSubmit)
            {
                IsSubmitVisible = true;
                IsStatusVisible = false;
            }
            else
            {   
                IsSubmitVisible = false;
                IsStatusVisible = _allowToRealizeOrEdit;
            }
        }

        /// <summary>
        /// Walks a copied list of the properties on a thread-pool thread, matching names
        /// case-insensitively; a later property with the same name overwrites an earlier one. Cells
        /// require a non-empty property, while date and duration properties are stored even when
        /// empty.
        /// </summary>
        private async Task PrepareRequestProperties(List<IRequestProperty> requestprops, bool nonProjectHours)
        {
            await Task.Run(async () =>
            {
                foreach (var requestprop in requestprops.ToList())
                {
                    // This check stands apart from the chain below. RawValue must be a Guid or the
                    // cast throws, and the caption is a fixed translation rather than the
                    // property's own Caption.
                    if ("AccountID".Equals(requestprop.Name, StringComparison.OrdinalIgnoreCase) && !requestprop.IsEmpty())
                    {
                        string text = Utilities.StripUglyStrings(requestprop.BrowserDisplayDescription);
                        var accountId = (Guid)requestprop.RawValue;
                        _accountCell = new PSACardDataCellModel("Account",
                            Translator.Translate("8", "Account"),
                            text,
                            SvgIconLoader.GetStream(typeof(HourEntryIcons), HourEntryIcons.Account),
                            accountId);
                    }
                    // Project, document and date names are tested only when the name is not
                    // ItemCode.
                    if ("ItemCode".Equals(requestprop.Name, StringComparison.OrdinalIgnoreCase) && !requestprop.IsEmpty())
                    {
                        string text = Utilities.StripUglyStrings(requestprop.BrowserDisplayDescription);

                        _activityCell = new PSACardDataCellModel("Activity",
                            requestprop.Caption,
                            text,
                            SvgIconLoader.GetStream(CoreIcons.Signpost),
                            null);
                    }
                    else if ("ProjectNumber".Equals(requestprop.Name, StringComparison.OrdinalIgnoreCase) && !requestprop.IsEmpty())
                    {
                        string text = Utilities.StripUglyStrings(requestprop.BrowserDisplayDescription);
                        _projectCell = new PSACardDataCellModel("Project",
                            requestprop.Caption,
                            text,
                            SvgIconLoader.GetStream(typeof(HourEntryIcons), HourEntryIcons.Project),
                            requestprop.RawValue);
                    }
                    else if ("DocumentID".Equals(requestprop.Name, StringComparison.OrdinalIgnoreCase) && !requestprop.IsEmpty())
                    {
                        // Unlike the other cells, the document text is used without
                        // StripUglyStrings.
                        _documentCell = new PSACardDataCellModel("Document",
                            requestprop.Caption,
                            requestprop.BrowserDisplayDescription,
                            SvgIconLoader.GetStream(typeof(HourEntryIcons), HourEntryIcons.Document),
                            requestprop.RawValue);
                    }
                    else if ("StartDate".Equals(requestprop.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        // Each duration cast assumes the property has that exact generic type;
                        // otherwise the cast throws inside Task.Run and reaches the await in
                        // Refresh.
                        _durationData.StartDatePlanned = (RequestProperty<DateTime?>)requestprop;
                    }
                    else if ("EndDate".Equals(requestprop.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        _durationData.EndDatePlanned = (RequestProperty<DateTime?>)requestprop;
                    }
                    else if ("StartDateRealized".Equals(requestprop.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        _durationData.StartDateRealized = (RequestProperty<DateTime?>)requestprop;
                    }
                    else if ("EndDateRealized".Equals(requestprop.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        _durationData.EndDateRealized = (RequestProperty<DateTime?>)requestprop;
                    }
                    else if ("DurationInHour".Equals(requestprop.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        // DurationInHour maps to planned, QuantityRealized to invoiced and
                        // DurationInHourRealized to realized duration.
                        _durationData.DurationPlanned = (RequestProperty<double?>)requestprop;
                    }
                    else if ("QuantityRealized".Equals(requestprop.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        _durationData.DurationInvoiced = (RequestProperty<double?>)requestprop;
                    }
                    else if ("DurationInHourRealized".Equals(requestprop.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        _durationData.DurationRealized = (RequestProperty<double?>)requestprop;
                    }
                }
                // Runs after the loop so SetPeriod sees every date and duration property of this
                // request.
                PrepareDurationData();
            });
        }

        /// <summary>
        /// Picks the duration to submit. A picker value always wins. Without one, if realized is
        /// 6.5 and planned is 8, it sends 6.5 through RealizeWithNewDuration; if realized equals
        /// planned, or realized is null, it calls plain Realize.
        /// </summary>
        private async void Realize(double? newDuration = null)
        {
            try
            {
                RealizeResult result = null;

                if (!newDuration.HasValue && _durationData != null && _durationData.DurationRealized != null && _durationData.DurationRealized.Value.HasValue)
                {
                    if (_durationData.DurationRealized.Value.Value != _durationData.DurationPlanned.Value.Value)
                    {
                        newDuration = _durationData.DurationRealized.Value.Value;
                    }
                }

                if (newDuration.HasValue)
                {
                    result = await _hourEntryRepository.RealizeWithNewDuration(_requestId, newDuration, null, false);
                }
                else
                {
                    result = await _hourEntryRepository.Realize(_requestId, null, false);
                }

                // When mandatory fields are missing, it opens the edit card in MandatoryAction
                // mode with the returned request and action, and skips the success notification.
                if (result.ResultType == RealizeResult.RealizeResultType.RealizeResultTypeMandatoryFields)
                {
                    await _navigationService.NavigateTo<IRequestCardEditViewModel>(new RequestNavigationParameter(result.Request.RequestId, CardMode.MandatoryAction, result.Action));
                    return;
                }

                NotificationService.ShowNotificationBarOnly(Translator.Translate("41861", "Your hours have been submitted"), "", 1500, 0);

                // With BackTo set it navigates back to that page; otherwise it stays and reloads.
                if(Parameter.BackTo != null)
                {
                    await _navigationService.GoBackTill(Parameter.BackTo);
                }
                else
                {
                    // Reloads in place with the non-project flag false, then asks listeners to
                    // refresh the list.
                    Refresh(_requestId, false);
                    MessagingCenter.Instance.Send<IHourEntryMiniCardViewModel>(this, "refreshlist");
                }
            }
            catch (Exception ex)
            {
                // Any exception from the repository, the navigation or the reload start ends up in
                // the shared handler.
                await CyveTix.App.Helpers.Utilities.HandleException(ex);
            }
        }


        private void PrepareDurationData()
        {
            // Does nothing when no duration data exists yet.
            _durationData?.SetPeriod();
        }
    }
}
