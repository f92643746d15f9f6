/*
 * Serves as the shared base for request card screens that show, edit or create one request. A
 * navigation parameter loads the request from RequestCache into CurrentRequest and sets Mode,
 * which forwards the mode to the action, attachment and remarks bars. Appearing then calls
 * RedrawScreen, which rebuilds remarks, title, attachments, field cells, action bar and process
 * flow on the main thread. Derived classes take part through OnNavigationParameterSet,
 * OnRedrawScreen, OnPrepareProperties and OnScreenRedrawn. Saving runs through DoSave, and action
 * bar actions run through DoAction, which picks its path by the action's name. Repository results
 * replace CurrentRequest, and the save and the generic action path also store them in
 * RequestCache.
 */
using DryIoc;
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using CyveTix.Helpers.Collections;
using CyveTix.App.Helpers;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.DataModels;
using CyveTix.Synergy.Controls.CellModels;
using CyveTix.Synergy.Controls.Controls.CellModels;
using CyveTix.App.Interfaces;
using TorveDor.Request.Interfaces;
using TorveDor.Request.Controls.Cells.CellModels;
using TorveDor.Request.Controls.ViewModels;
using TorveDor.Request.DataModels;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Models;
using TorveDor.Request.Helpers;
using CyveTix.App.Controls;
using CyveTix.Repositories;
using Xamarin.Forms;
using System.Collections;

namespace TorveDor.Request.ViewModels
{
    /// <summary>
    /// Passes itself to ProcessFlowViewModel and ActionBarViewModel in the constructor, so those
    /// view models call back into the IProcessFlowActions and IActionBarActions members below.
    /// </summary>
    public abstract class BaseRequestViewModel : BaseViewModel, IProcessFlowActions, IActionBarActions
    {
        protected readonly INavigationService _navigationService;
        protected readonly IRequestRepository _requestRepository;
        protected readonly IApplicationInfo _applicationInfo;
        private readonly ILocale _locale;
        /// <summary>
        /// Stays true until the end of the first OnViewIsAppearing, so only the first appearance
        /// redraws unconditionally.
        /// </summary>
        private bool _firstLoad = true;

        #region Fields
        #region Data
        /// <summary>
        /// The request this screen works on. Parameter sets it from RequestCache, and DoSave,
        /// DoAction and Reload replace it with their results. OnInitialized and RedrawScreen read
        /// it without a null check, so Parameter has to be set before the view initializes or
        /// appears.
        /// </summary>
        protected Models.Request CurrentRequest;
        #endregion
        private CardMode _mode;
        /// <summary>
        /// Filled by CreateRequestCells when a property named "Signature" is met, and read by
        /// DoSave to require a new signature; it stays null when no such property has been drawn.
        /// </summary>
        private IRequestProperty _signatureProperty;
        #region Properties
        private BaseViewModel _backTo;
        /// <summary>
        /// Page to return to with GoBackTill after a new request is saved or a request is deleted;
        /// it comes from the navigation parameter.
        /// </summary>
        public BaseViewModel BackTo { get => _backTo; set { if (Equals(_backTo, value)) return; _backTo = value; OnPropertyChanged(); } }
        /// <summary>
        /// Write-only entry point for navigation. A Guid opens that request in View mode, and a
        /// RequestNavigationParameter supplies the id, mode and BackTo itself. Any other value,
        /// including null, leaves the screen unchanged.
        /// </summary>
        public object Parameter
        {
            set
            {
                RequestNavigationParameter parameter = null;

                if (value is Guid navigationArg)
                {
                    parameter = new RequestNavigationParameter(navigationArg, CardMode.View);
                }
                else if (value is RequestNavigationParameter)
                {
                    parameter = value as RequestNavigationParameter;
                }

                if (parameter != null)
                {
                    CurrentRequest = RequestCache.GetRequest(parameter.RequestId);
                    Mode = parameter.Mode;
                    BackTo = parameter.BackTo;

                    // Runs last, so overrides already see CurrentRequest, Mode and BackTo from
                    // this parameter.
                    OnNavigationParameterSet(parameter);
                }
            }
        }
        private TitlebarViewModel _titlebar;
        public TitlebarViewModel Titlebar { get => _titlebar; set { if (Equals(_titlebar, value)) return; _titlebar = value; OnPropertyChanged(); } }
        private string _description;
        public string Description { get => _description; set { if (string.Equals(_description, value, StringComparison.Ordinal)) return; _description = value; OnPropertyChanged(); } }
        /// <summary>
        /// Changing the mode forwards it to the action, attachment and remarks bars. Setting the
        /// same value returns early, so the bars are not told twice. ProcessFlow and SignatureBar
        /// are not informed here.
        /// </summary>
        public CardMode Mode
        {
            get => _mode;
            set
            {
                if (_mode == value)
                    return;

                _mode = value;
                OnPropertyChanged();

                ActionBar?.SetMode(_mode);
                AttachmentBar?.SetMode(_mode);
                RemarksBar?.SetMode(_mode);
            }
        }
        /// <summary>
        /// Holds the translated default set in the constructor. RedrawScreen copies it into
        /// AttachmentBar before redrawing attachments, so a change takes effect at the next redraw.
        /// </summary>
        private string _uploadFileNamePrefix;
        /// <summary>
        /// Gets or sets the uploadfilename prefix (without the suffix).
        /// </summary>
        /// <value>The uploadfilename prefix.</value>
        public string UploadFileNamePrefix
        {
            get => _uploadFileNamePrefix;
            set
            {
                if (string.Equals(_uploadFileNamePrefix, value, StringComparison.Ordinal))
                    return;

                _uploadFileNamePrefix = value;
                OnPropertyChanged();
            }
        }
        private string _requestType;
        /// <summary>
        /// Filled in OnInitialized with the request type description in upper case.
        /// </summary>
        public string RequestType { get => _requestType; set { if (string.Equals(_requestType, value, StringComparison.Ordinal)) return; _requestType = value; OnPropertyChanged(); } }
        private bool _actionBarVisible;
        public bool ActionBarVisible { get => _actionBarVisible; set { if (_actionBarVisible == value) return; _actionBarVisible = value; OnPropertyChanged(); } }
        #region ViewModels
        private ActionBarViewModel _actionBar;
        public ActionBarViewModel ActionBar { get => _actionBar; set { if (Equals(_actionBar, value)) return; _actionBar = value; OnPropertyChanged(); } }

        /// <summary>
        /// Gets or sets the request fields.
        /// </summary>
        /// <value>The request fields.</value>
        private ObservableCollection<BaseEntityCellModel> _requestFields;
        /// <summary>
        /// The constructor creates this collection once; CreateRequestCells clears and refills the
        /// same instance on every field redraw rather than assigning a new one.
        /// </summary>
        public ObservableCollection<BaseEntityCellModel> RequestFields { get => _requestFields; set { if (Equals(_requestFields, value)) return; _requestFields = value; OnPropertyChanged(); } }

        /// <summary>
        /// Get-only: created once in the constructor.
        /// </summary>
        public ProcessFlowViewModel ProcessFlow { get; }

        public RemarksBarViewModel RemarksBar { get; }

        private AttachmentBarViewModel _attachmentBar;
        public AttachmentBarViewModel AttachmentBar { get => _attachmentBar; protected set { if (Equals(_attachmentBar, value)) return; _attachmentBar = value; OnPropertyChanged(); } }

        private SignatureBarViewModel _signatureBar;
        public SignatureBarViewModel SignatureBar { get => _signatureBar; protected set { if (Equals(_signatureBar, value)) return; _signatureBar = value; OnPropertyChanged(); } }

        /// <summary>
        /// Gets or sets the edit button.
        /// </summary>
        /// <value>The edit button.</value>
        private IconLabelButtonViewModel _editButton;
        public IconLabelButtonViewModel EditButton { get => _editButton; set { if (Equals(_editButton, value)) return; _editButton = value; OnPropertyChanged(); } }

        /// <summary>
        /// Gets or sets the save button.
        /// </summary>
        /// <value>The save button.</value>
        private IconLabelButtonViewModel _saveButton;
        public IconLabelButtonViewModel SaveButton { get => _saveButton; set { if (Equals(_saveButton, value)) return; _saveButton = value; OnPropertyChanged(); } }

        /// <summary>
        /// Gets or sets the cancel button.
        /// </summary>
        /// <value>The cancel button.</value>
        private IconLabelButtonViewModel _cancelButton;
        public IconLabelButtonViewModel CancelButton { get => _cancelButton; set { if (Equals(_cancelButton, value)) return; _cancelButton = value; OnPropertyChanged(); } }
        #endregion
        #endregion

        /// <summary>
        /// Locale and application info are taken from the IoC container. The remarks, attachment
        /// and signature bars each get an IRequestRepository resolved from the container instead of
        /// the requestRepository argument.
        /// </summary>
        protected BaseRequestViewModel(INavigationService navigationService, IRequestRepository requestRepository, IMediaHandler mediaHandler)
        {
            _locale = IoC.Container.Resolve<ILocale>();
            _navigationService = navigationService;
            _requestRepository = requestRepository;
            _applicationInfo = IoC.Container.Resolve<IApplicationInfo>();

            // ActionBar and ProcessFlow receive this instance as their callback target;
            // AnalyticsScreenName comes from the base view model.
            ActionBar = new ActionBarViewModel(this, navigationService);
            ProcessFlow = new ProcessFlowViewModel(this, _applicationInfo.UserInfo.ResourceId, AnalyticsScreenName);
            RemarksBar = new RemarksBarViewModel(_applicationInfo.UserInfo?.FullName, IoC.Container.Resolve<IRequestRepository>(), _navigationService);
            AttachmentBar = new AttachmentBarViewModel(_applicationInfo, IoC.Container.Resolve<IRequestRepository>(), navigationService, mediaHandler);
            SignatureBar = new SignatureBarViewModel(_applicationInfo, IoC.Container.Resolve<IRequestRepository>(), _navigationService);

            RequestFields = new ObservableCollection<BaseEntityCellModel>();
            UploadFileNamePrefix = Translator.Translate("31617", "Attachment");
            // The commands are created before the buttons, because each button's Command is taken
            // from these properties; built afterwards, the buttons would hold null commands.
            RequestFieldTappedCommand = new Command<BaseEntityCellModel>(HandleRequestFieldTappedCommand);
            EditCommand = new Command(HandleEditCommand);
            SaveCommand = new Command(HandleSaveCommand);
            CancelCommand = new Command(HandleCancelCommand);

            // Each button gets an icon stream, a label translated by key with an English fallback,
            // and its command.
            EditButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Edit), Translator.Translate("25319", "Edit"), false, false, false, false)
            {
                Command = EditCommand
            };
            SaveButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.OK), Translator.Translate("24522", "Save"), false, false, false, false)
            {
                Command = SaveCommand
            };
            CancelButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Cancel), Translator.Translate("1021", "Cancel"), false, false, false, false)
            {
                Command = CancelCommand
            };

            // Starts with an empty title; RedrawScreen sets it from the request description.
            Titlebar = new TitlebarViewModel("", true, false);
        }

        #region Events
        /// <summary>
        /// Hook called at the end of every RedrawScreen, on the main thread, after fields, action
        /// bar and process flow are drawn.
        /// </summary>
        protected virtual void OnScreenRedrawn()
        {
        }

        /// <summary>
        /// Hook called from the Parameter setter once the request, mode and BackTo are in place.
        /// </summary>
        protected virtual void OnNavigationParameterSet(RequestNavigationParameter parameter)
        {
        }
        #endregion

        #region Overridden members
        /// <summary>
        /// Cancels the repository's pending work when the view goes away; in DoSave an
        /// OperationCanceledException only clears the loading state.
        /// </summary>
        public override void OnViewDestroyed()
        {
            base.OnViewDestroyed();

            _requestRepository.Cancel();
        }

        /// <summary>
        /// Runs once the view model is initialized. It registers the request as opened and, when
        /// the request offers a "MarkAsRead" action, performs it and broadcasts "SetRead" with the
        /// id and true. It is async void, so callers do not wait for these server calls.
        /// </summary>
        protected override async void OnInitialized()
        {
            base.OnInitialized();

            this.IsLoading = false;

            // The id is turned into text for RegisterRequestOpened and the message, and parsed
            // back to a Guid for DoAction.
            var requestId = CurrentRequest.RequestId.ToString();
            RequestType = CurrentRequest.RequestTypeDescription.ToUpperInvariant();
            // Authentication failures go to Utilities.HandleException. Any other exception is
            // caught and ignored, so a failed read marking leaves the screen as it is.
            try
            {
                _requestRepository.RegisterRequestOpened(requestId);

                // The action name is matched exactly and case-sensitively; without that action no
                // read marking is sent.
                var actInfo = CurrentRequest.Actions.FirstOrDefault(x => x.Name.Equals("MarkAsRead"));
                if (actInfo != null)
                {
                    await this._requestRepository.DoAction(Guid.Parse(requestId), "MarkAsRead", "");
                    // Listeners get an object array holding the id as text and the read flag, here
                    // true.
                    MessagingCenter.Send(this, "SetRead", new object[] { requestId, true });
                }
            }
            catch (CalvetroAuthenticationException ex) { await Utilities.HandleException(ex); }
            catch (Exception) { }
        }

        protected override void OnViewIsDisappearing(object sender, EventArgs e)
        {
            base.OnViewIsDisappearing(sender, e);
        }

        protected override void OnViewIsAppearing(object sender, EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);

            // On the first appearance the screen is always drawn. On later ones, View mode
            // re-reads the cache to pick up edits made on the edit screen, while Edit and New modes
            // keep their unsaved state (fields, new attachments) after a popup or page closes.
            if (!_firstLoad)
            {
                // refresh in case this is an edit request
                if (Mode == CardMode.View)
                {
                    CurrentRequest = RequestCache.GetRequest(CurrentRequest.RequestId);
                    RedrawScreen();
                }
                else if (Mode == CardMode.Edit || Mode == CardMode.New)
                {
                    // coming back from a popup, does not need a redraw
                }
                else
                {
                    RedrawScreen();
                }
            }
            else
            {
                RedrawScreen();
            }

            // Cleared after the first pass, so later appearances take the mode-dependent branch
            // above.
            _firstLoad = false;
        }

        public override void OnSizeChanged(double width, double height)
        {
            base.OnSizeChanged(width, height);

            // Falls back to 4 stages when no request is loaded yet; for a request with 3 stages
            // the flow is sized with 3.
            int stageCount = 4;
            if (CurrentRequest != null)
            {
                stageCount = CurrentRequest.Stages.Count;
            }
            ProcessFlow?.SizeChanged(width, stageCount);
        }
        #endregion

        #region Interfaces
        #region IProcessFlowActions
        /// <summary>
        /// Navigates to the employee only when the navigation service reports that "Resource"
        /// entities can be opened; otherwise the tap does nothing.
        /// </summary>
        public void NavigateToEmployee(int employeeId)
        {
            if (NavigationService.CanNavigateToEntity("Resource"))
            {
                _navigationService.NavigateToEntity("Resource", employeeId);
            }
        }

        /// <summary>
        /// Shows the grouped list of other actors in a flyout.
        /// </summary>
        public void ShowOtherPeopleList(List<CyveTix.Helpers.Collections.GroupingCollection<ActorCellModel>> otherPeople)
        {
            _navigationService.ShowFlyout<IOtherPeopleListViewModel>(otherPeople);
        }

        public void NavigateToMandatoryScreen()
        {
        }
        #endregion

        #region IActionBarActions
        /// <summary>
        /// Uses the action's name for analytics and falls back to actionId: a null action with
        /// actionId "X" logs "XTapped". It then closes popups and hands over to DoAction with the
        /// request's own property list. DoAction is async void and is not awaited, so this method
        /// finishes before the action does.
        /// </summary>
        public async void ActionBarAction(Models.Action action, string actionId, bool goBackAfterwards = false)
        {
            var actionName = string.Empty;
            if (action != null && !string.IsNullOrWhiteSpace(action.Name))
            {
                actionName = action.Name;
            }
            else
            {
                actionName = actionId;
            }

            AnalyticsCore.SendEvent(AnalyticsScreenName, $"{actionName}Tapped");

            await _navigationService.CloseAllPopups();
            this.DoAction(action, actionId, this.CurrentRequest.RequestProperties, goBackAfterwards);
        }

        public async Task ActionBarNextAction(Models.Action action)
        {
            await _navigationService.CloseAllPopups();

            // Counts mandatory fields that are still empty before the action is allowed to run.
            var emptyFields = RequestTools.CountEmptyMandatoryFields(CurrentRequest, false);
            if (emptyFields > 0)
            {
                // From View mode, the user is sent to the edit screen in MandatoryAction mode with
                // the action attached, so it can run once the fields are filled. In any other mode
                // only a message is shown. With 2 empty fields in View mode the edit screen opens;
                // with 2 in Edit mode the message appears.
                if (Mode == CardMode.View)
                {
                    // switch to mandatory edit mode
                    await _navigationService.NavigateTo<IRequestCardEditViewModel>(new RequestNavigationParameter(CurrentRequest.RequestId, CardMode.MandatoryAction, action));
                }
                else
                {
                    await Utilities.ShowMessage(Translator.Translate("41573", "Fill in mandatory field(s)"));
                }
            }
            else
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "NextActionTapped", action.Name, 0);

                // goBackAfterwards is true only in MandatoryAction and MandatoryReject modes, so
                // the edit screen opened for missing fields closes after the action runs; other
                // modes redraw in place.
                ActionBarAction(action, string.Empty, Mode == CardMode.MandatoryAction || Mode == CardMode.MandatoryReject);
            }
        }

        /// <summary>
        /// Closes popups, then starts Reload without awaiting it; Reload manages its own loading
        /// state and errors.
        /// </summary>
        public async void ActionBarRefresh()
        {
            await _navigationService.CloseAllPopups();

            Reload();
        }
        #endregion
        #endregion

        #region Commands
        #region RequestFieldTappedCommand

        /// <summary>
        /// Gets the request field tapped command.
        /// </summary>
        /// <value>The request field tapped command.</value>
        public ICommand RequestFieldTappedCommand { get; }

        /// <summary>
        /// Only in View mode does a tap open the linked entity, using the property's Entity name
        /// and RawValue. Properties without an Entity, and taps in any other mode, do nothing.
        /// </summary>
        private void HandleRequestFieldTappedCommand(BaseEntityCellModel item)
        {
            if (Mode == CardMode.View)
            {
                var property = item.Property;
                if (!string.IsNullOrWhiteSpace(property?.Entity))
                {
                    AnalyticsCore.SendEvent(AnalyticsScreenName, $"{property.Entity}Tapped");

                    _navigationService.NavigateToEntity(property.Entity, property.RawValue);
                }
            }
        }
        #endregion

        #region EditCommand

        /// <summary>
        /// Gets the edit command.
        /// </summary>
        /// <value>The edit command.</value>
        public ICommand EditCommand { get; }

        /// <summary>
        /// Opens the edit screen for the same request in Edit mode; the navigation is not awaited.
        /// </summary>
        private void HandleEditCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "EditTapped");

            _navigationService.NavigateTo<IRequestCardEditViewModel>(new RequestNavigationParameter(CurrentRequest.RequestId, CardMode.Edit));
        }
        #endregion

        #region SaveCommand

        /// <summary>
        /// Gets the save command.
        /// </summary>
        /// <value>The save command.</value>
        public ICommand SaveCommand { get; }

        /// <summary>
        /// Sends the SaveTapped event and starts DoSave, which is async void and not awaited.
        /// </summary>
        private void HandleSaveCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "SaveTapped");

            DoSave();
        }
        #endregion

        #region CancelCommand

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        /// <value>The cancel command.</value>
        public ICommand CancelCommand { get; }

        /// <summary>
        /// Goes back without calling the repository, so nothing on the card is saved.
        /// </summary>
        private async void HandleCancelCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "CancelTapped");

            await _navigationService.GoBack();
        }
        #endregion
        #endregion

        #region Methods
        #region Redraw

        /// <summary>
        /// Redraws the screen using CurrentRequest
        /// </summary>
        protected void RedrawScreen()
        {
            // The drawing runs through Device.BeginInvokeOnMainThread, so RedrawScreen may be
            // called from any thread and returns before the drawing is done. Inside the lambda the
            // order is fixed: OnRedrawScreen first, then remarks, title, attachments, fields,
            // action bar and process flow, with OnScreenRedrawn last.
            Device.BeginInvokeOnMainThread(
            async () =>
            {
                OnRedrawScreen();

                RemarksBar?.RedrawRemarks(CurrentRequest, Mode);

                // The description text doubles as the title bar text; a missing Description gives
                // a null title.
                Description = CurrentRequest.Description?.Value;
                Titlebar?.SetTitle(Description);

                // The prefix has to be copied before RedrawAttachments so the bar uses the current
                // value.
                AttachmentBar.UploadFileNamePrefix = UploadFileNamePrefix;
                AttachmentBar.RedrawAttachments(CurrentRequest, Mode);
                // A prefilled attachment is handled once: both branches clear it, so later redraws
                // do not repeat the message or the upload. A request type without an Attachments
                // property shows a message and drops the prefill.
                if (CurrentRequest.PrefilledAttachment != null)
                {
                    if (CurrentRequest.Attachments == null)
                    {
                        await Utilities.ShowMessage(Translator.TranslateToDo("This request type doesn't support Attachments."));
                        CurrentRequest.PrefilledAttachment = null;
                    }
                    else
                    {
                        // The loading indicator covers only the prefill upload.
                        this.IsLoading = true;
                        await AttachmentBar.PrefillAttachment(CurrentRequest.PrefilledAttachment);
                        CurrentRequest.PrefilledAttachment = null;
                        this.IsLoading = false;
                    }
                }

                // Fields are rebuilt after attachments, and CreateRequestCells also redraws the
                // signature bar.
                RedrawFields();

                ActionBar.Redraw(CurrentRequest);

                if (Mode == CardMode.View)
                {
                    // Stages are drawn only in View mode.
                    ProcessFlow?.RedrawStages(CurrentRequest);
                }

                OnScreenRedrawn();
            });
        }

        /// <summary>
        /// Called first in every redraw, on the main thread, before any part of the screen is
        /// rebuilt.
        /// </summary>
        protected abstract void OnRedrawScreen();

        #endregion

        #region Save

        /// <summary>
        /// Does the save.
        /// </summary>
        protected async void DoSave()
        {
            // Log user action
            AnalyticsCore.SendEvent(AnalyticsScreenName, "SaveTapped");

            // DoSave creates, submits or saves the request and stores the result in RequestCache.
            // It then saves a new signature and new attachments and leaves the page. IsLoading is
            // cleared only in the catch blocks; on success the page is left through GoBack or
            // GoBackTill.
            this.IsLoading = true;
            try
            {
                // Remembered for two later steps: the attachment upload, which is told whether the
                // request was just created, and the choice between GoBackTill and GoBack.
                bool newMode = false;
                if (CurrentRequest.IsNew)
                {
                    // We are creating a draft for either EForm types or
                    // mandatory attachment request types. In both cases, 
                    // this occurs when the request has an Attachments property.
                    newMode = true;
                    // A new request whose Attachments property is mandatory needs at least one
                    // newly uploaded file. When a mandatory signature property exists, it also
                    // needs a new signature; then a draft is created. Other new requests are
                    // submitted directly. For example, mandatory attachments with an empty upload
                    // list throw before any server call.
                    if (CurrentRequest.Attachments != null && CurrentRequest.Attachments.IsMandatory)
                    {
                        if (AttachmentBar.NewlyUploadedAttachments == null ||
                            !AttachmentBar.NewlyUploadedAttachments.Any())
                        {
                            // Thrown validation errors reach the general catch below, which passes
                            // them to Utilities.HandleException and clears IsLoading.
                            throw new CalvetroException($"{Translator.Translate("1795", "Mandatory")}: {CurrentRequest.Attachments.Caption} ");
                        }
                        if (_signatureProperty != null &&
                            _signatureProperty.IsMandatory &&
                            SignatureBar.NewSignature == null)
                        {
                            throw new CalvetroException($"{Translator.Translate("1795", "Mandatory")}: {_signatureProperty.Caption} ");
                        }
                        // Here and after SubmitRequest, CurrentRequest is replaced by the server's
                        // result, so the later steps use the id of the newly created request.
                        CurrentRequest = await _requestRepository.CreateDraftRequest(CurrentRequest.RequestType, SelectRequestPropertiesForSave());
                    }
                    else
                    {
                        CurrentRequest = await _requestRepository.SubmitRequest(CurrentRequest.RequestType, SelectRequestPropertiesForSave());
                    }

                    // Feed and workflow listeners are told to refresh after a request is created.
                    MessagingCenter.Instance.Send<BaseViewModel>(this, "FeedRefresh");
                    MessagingCenter.Instance.Send(this, "WorkflowRefresh");

                    _requestRepository.RegisterRequestOpened(CurrentRequest.RequestId.ToString());
                }
                else
                {
                    // An existing request is saved by its id, and listeners receive the updated
                    // request with "RequestEdited".
                    CurrentRequest = await _requestRepository.SaveRequest(CurrentRequest.RequestId, SelectRequestPropertiesForSave());
                    MessagingCenter.Send(this, "RequestEdited", CurrentRequest);
                }

                // Save the request to cache
                RequestCache.SetRequest(CurrentRequest);

                // Collects upload failures; one failed file does not stop the loop, so the other
                // files are still saved.
                bool attachmentsWentWrong = false;
                // The signature bar is given the saved request before saving, so the signature
                // goes to the request that now exists.
                if (SignatureBar.NewSignature != null)
                {
                    SignatureBar.SetCurrentRequest(CurrentRequest);
                    await SignatureBar.SaveSignature();
                }
                if (AttachmentBar.NewlyUploadedAttachments != null)
                {
                    // Each attachment is saved with its own name and extension: the one-call link
                    // carries neither, and a file without them could not be opened.
                    foreach (var item in AttachmentBar.NewlyUploadedAttachments)
                    {
                        try
                        {
                            // DocumentId and AttachmentCount change only after the upload call
                            // returns without an exception.
                            await _requestRepository.SaveAttachmentToRequest(CurrentRequest.RequestId, item.Id, item.AttachmentFileName, item.AttachmentFileExtension, newMode);
                            item.DocumentId = CurrentRequest.RequestId;
                            CurrentRequest.AttachmentCount++;
                        }
                        catch (System.Exception ex)
                        {
                            await Utilities.ShowMessage(ex.Message);
                            attachmentsWentWrong = true;
                        }
                    }

                    if (CurrentRequest.StatusId == 5) // Waiting for attachments
                    {
                        // After the uploads, a request in that status is submitted with its
                        // Attachments property set to true, and the returned request replaces
                        // CurrentRequest.
                        var props = new List<IRequestProperty>();
                        var prop = CurrentRequest.Attachments;
                        prop.Value = true;
                        props.Add(prop);

                        CurrentRequest = await this._requestRepository.DoAction(CurrentRequest.RequestId, "Submit", string.Empty, props);
                    }
                }

                // A newly created request with a BackTo page returns to that page; everything else
                // goes back one step.
                if (newMode && BackTo != null)
                {
                    await _navigationService.GoBackTill(BackTo);
                }
                else
                {
                    await _navigationService.GoBack();
                }

                // When any upload failed, the saved request is opened again after going back.
                if (attachmentsWentWrong)
                {
                    await _navigationService.NavigateToEntity("Request", CurrentRequest.RequestId);
                }
            }
            catch (OperationCanceledException)
            {
                // A cancelled operation ends the save quietly, with no message.
                this.IsLoading = false;
            }
            catch (Exception ex)
            {
                // Any other failure, including the validation errors above, is reported and the
                // loading state cleared.
                await Utilities.HandleException(ex);
                this.IsLoading = false;
            }
        }

        /// <summary>
        /// Copies a remarks property for a new request: the remark text is read through the Guid
        /// stored in RelatedProperty and uploaded again, and the new Guid becomes the copy's
        /// RelatedProperty. It returns null when copyMe or its RelatedProperty is missing, when
        /// either raw value is empty, or after a failure has been reported. Text that is not a
        /// valid Guid makes new Guid throw and also ends in null.
        /// </summary>
        private async Task<RequestProperty<string>> CopyRemarks(RequestProperty<string> copyMe)
        {
            RequestProperty<string> newProp = null;

            if (copyMe != null && copyMe.RelatedProperty != null && !string.IsNullOrEmpty(copyMe.RawValue?.ToString()))
            {
                var raw = copyMe.RelatedProperty.RawValue?.ToString();
                try
                {
                    if (!string.IsNullOrEmpty(raw))
                    {
                        newProp = new RequestProperty<string>()
                        {
                            Name = copyMe.Name,
                            Value = await _requestRepository.GetRemarks(new Guid(raw))
                        };

                        // The copy points to the freshly uploaded text rather than to the original
                        // remark's Guid.
                        newProp.RelatedProperty = new RequestProperty<Guid?>()
                        {
                            Name = copyMe.RelatedProperty.Name,
                            Value = await _requestRepository.UploadRemarks(newProp.Value)
                        };
                    }
                }
                catch (Exception ex)
                {
                    await Utilities.HandleException(ex);
                }
            }
            return newProp;
        }

        /// <summary>
        /// Copy the Description, Remarks and WorkflowRemarks, these values will be prefilled in
        /// the next request
        /// </summary>
        /// <returns>The request properties.</returns>
        /// <param name="props">Props.</param>
        private async Task CopyRequestProperties(List<object> props)
        {
            // Appends to the caller's list in this order: the description, the copied request
            // remarks, the copied workflow remarks, then every other property that has a value.
            if (CurrentRequest.Description != null)
            {
                props.Add(CurrentRequest.Description);
            }

            var remarks = await this.CopyRemarks(CurrentRequest.RequestRemarks);
            if (remarks != null)
            {
                props.Add(remarks);
            }
            var workflowRemarks = await this.CopyRemarks(CurrentRequest.WorkflowRemarks);
            if (workflowRemarks != null)
            {
                props.Add(workflowRemarks);
            }

            // Skips properties that are not to be copied: the description, both remarks by name,
            // "ID" and "RequestType". When WorkflowRemarks or RequestRemarks is null, Equals(null)
            // is false and nothing is skipped for it.
            foreach (var prop in CurrentRequest.RequestProperties)
            {
                if (CurrentRequest.Description != null && prop.Name.Equals(CurrentRequest.Description.Name))
                    continue;
                if (prop.Name.Equals(CurrentRequest.WorkflowRemarks?.Name))
                    continue;
                if (prop.Name.Equals("ID"))
                    continue;
                if (prop.Name.Equals("RequestType"))
                    continue;

                if (prop.Name.Equals(CurrentRequest.RequestRemarks?.Name))
                    continue;

                // Properties without a raw value are left out, so only filled values are
                // prefilled.
                if (prop.RawValue == null)
                    continue;

                props.Add(prop);
            }
        }

        #endregion

        #region Action

        /// <summary>
        /// Does the action.
        /// </summary>
        /// <param name="action">Action.</param>
        protected async void DoAction(Models.Action action, string actionId, IEnumerable<IRequestProperty> properties, bool goBackAfterwards)
        {
            // DoAction picks a path by the action name, compared case-insensitively except for
            // "MarkAsUnRead". The paths are Reject with empty mandatory fields, Copy, Remark or
            // Assign, Delete, and the generic server action. Exceptions are reported in the catch,
            // and IsLoading is cleared after every path, including right after a popup is shown.
            this.IsLoading = true;
            try
            {
                // A Reject with empty mandatory fields is not sent; the edit screen opens in
                // MandatoryReject mode with the action so the fields can be filled first.
                if ("Reject".Equals(action?.Name, StringComparison.OrdinalIgnoreCase) &&
                    RequestTools.GetEmptyMandatoryFields(CurrentRequest).Count > 0)
                {
                    MessagingCenter.Instance.Send(this, "WorkflowRefresh");

                    await _navigationService.NavigateTo<IRequestCardEditViewModel>(new RequestNavigationParameter(CurrentRequest.RequestId, CardMode.MandatoryReject, action));
                }
                else if ("Copy".Equals(action?.Name, StringComparison.OrdinalIgnoreCase))
                {
                    // The previous page is read before GoBack changes the navigation stack. The
                    // request type list then opens with the copied values and returns to that
                    // page, or to this one when there is none.
                    var prefillData = new List<object>();
                    await CopyRequestProperties(prefillData);
                    var prev = this._navigationService.GetPreviousPage();
                    await this._navigationService.GoBack(false);
                    await this._navigationService.NavigateTo<IRequestTypeListViewModel>(
                        new RequestTypeListParameter { Mode = RequestTypeListMode.Normal, PrefillData = prefillData, BackTo = prev ?? this });
                }
                else if ("Remark".Equals(action?.Name, StringComparison.OrdinalIgnoreCase) ||
                         "Assign".Equals(action?.Name, StringComparison.OrdinalIgnoreCase))
                {
                    // The popup is cast to its concrete type to set Action, Properties and the
                    // Done handler, and its result is handled in SelectEmployees_Done. Properties
                    // becomes null when the passed sequence is not a List<IRequestProperty>.
                    var popup = IoC.Container.Resolve<ISelectEmployeeListViewModel>() as SelectEmployeeListViewModel;
                    popup.Action = action.Name;
                    popup.Properties = properties as List<IRequestProperty>;
                    popup.Done += this.SelectEmployees_Done;
                    _navigationService.ShowPopUp<ISelectEmployeeListViewModel>(popup, null, true);
                }
                else if ("Delete".Equals(action?.Name, StringComparison.OrdinalIgnoreCase))
                {
                    // Only a confirmed delete is sent; answering No leaves the request untouched.
                    // After deleting, the workflow refreshes and navigation returns to BackTo.
                    if (await Utilities.ShowDialog(
                        Translator.Translate("16636", "Delete"),
                        Translator.Translate("39506", "Are you sure you want to delete this request?"),
                            Translator.Translate("1014", "YES"),
                            Translator.Translate("1015", "No")))
                    {
                        this.CurrentRequest = await this._requestRepository.DoAction(CurrentRequest.RequestId, action.Name, actionId, properties);
                        MessagingCenter.Instance.Send(this, "WorkflowRefresh");
                        await _navigationService.GoBackTill(BackTo);
                    }
                }
                else 
                {
                    // Every other name, including a null action, runs as a server action. The
                    // returned request is cached, and then either the page closes or the screen
                    // redraws.
                    this.CurrentRequest = await this._requestRepository.DoAction(CurrentRequest.RequestId, action?.Name, actionId, properties);

                    // Save the request to cache
                    RequestCache.SetRequest(CurrentRequest);

                    if (goBackAfterwards)
                    {
                        await _navigationService.GoBack();
                    }
                    else
                    {
                        RedrawScreen();
                    }

                    // Exact, case-sensitive match: "MarkAsUnRead" sends "SetRead" with the id and
                    // false instead of a workflow refresh.
                    if ("MarkAsUnRead".Equals(action?.Name))
                    {
                        var id = this.CurrentRequest.RequestId.ToString();
                        MessagingCenter.Send(this, "SetRead", new object[] { id, false });
                    }
                    else
                    {
                        MessagingCenter.Instance.Send(this, "WorkflowRefresh");
                    }
                }
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }

            this.IsLoading = false;
        }

        /// <summary>
        /// Handles the employee popup's result. Popups are closed first, then the chosen action
        /// runs with the selected cell's Id as actionId and the popup's properties.
        /// </summary>
        private async void SelectEmployees_Done(object sender, SelectEmployeeListEventArgs e)
        {
            await _navigationService.CloseAllPopups();

            try
            {
                // Failures are reported, and no redraw happens. The result is not kept, so
                // a redraw after success shows the cached CurrentRequest.
                await this._requestRepository.DoAction(CurrentRequest.RequestId, e.Action, e.Cell.Id.ToString(), e.Properties);
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
                // If error, then no redraw
                return;
            }
            // A successful Assign refreshes the workflow and returns to the root page; any other
            // successful action redraws the screen.
            if ("Assign".Equals(e.Action, StringComparison.OrdinalIgnoreCase))
            {
                // when this action is successful, this request should no longer be visible for this user
                MessagingCenter.Instance.Send(this, "WorkflowRefresh");
                // navigate back to initial screen
                await _navigationService.GoBackToRoot();
                return;
            }
            else
            {
                // Refresh details
                RedrawScreen();
            }
        }
        #endregion

        #region SelectRequestPropertiesForSave

        /// <summary>
        /// Selects the request properties for save.
        /// </summary>
        /// <returns>The request properties for save.</returns>
        protected IEnumerable<IRequestProperty> SelectRequestPropertiesForSave()
        {
            // The request's own property list is changed in place, not copied. Each property is
            // added only when it is not already in the list, so calling this twice on the same
            // CurrentRequest adds nothing a second time.
            var properties = CurrentRequest.RequestProperties;

            // Description is matched by name, so any property with the same name keeps it out;
            // remarks and attachments are matched with Contains.
            if (CurrentRequest.Description != null)
            {
                if (!properties.Any(p => p.Name.Equals(CurrentRequest.Description.Name)))
                {
                    properties.Add(CurrentRequest.Description);
                }
            }
            if (CurrentRequest.RequestRemarks != null && !properties.Contains(CurrentRequest.RequestRemarks))
            {
                properties.Add(CurrentRequest.RequestRemarks);
            }
            if (CurrentRequest.WorkflowRemarks != null && !properties.Contains(CurrentRequest.WorkflowRemarks))
            {
                properties.Add(CurrentRequest.WorkflowRemarks);
            }

            // The Attachments property's Value is set to true on every call, whether or not it is
            // already in the list.
            if (CurrentRequest.Attachments != null)
            {
                var prop = CurrentRequest.Attachments;
                prop.Value = true;
                if (!properties.Contains(prop))
                {
                    properties.Add(prop);
                }
            }

            // The returned sequence is CurrentRequest.RequestProperties itself, with the
            // additions.
            return properties;
        }

        #endregion

        #region Reload

        /// <summary>
        /// Reloads the request from server
        /// </summary>
        private async void Reload()
        {
            // Fetches the request again by id, replaces CurrentRequest and redraws; on failure the
            // error is reported and the old request stays.
            this.IsLoading = true;

            try
            {
                this.CurrentRequest = await this._requestRepository.GetRequest(this.CurrentRequest.RequestId);
                this.RedrawScreen();
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }

            // RedrawScreen queues its work on the main thread, so loading may end before the
            // redraw finishes.
            this.IsLoading = false;
        }
        #endregion

        #region RedrawFields
        /// <summary>
        /// Creates the request cells.
        /// </summary>
        private void RedrawFields()
        {
            // Collects what the field list shows. Any mode other than View and Copy shows the
            // description and every property. View and Copy show only properties that are not
            // empty, and View alone adds a read-only Request ID row.
            var properties = new List<IRequestProperty>();

            // Do not show Description property when Card.Mode = View
            if (Mode != CardMode.View && Mode != CardMode.Copy && CurrentRequest.Description != null)
            {
                properties.Add(CurrentRequest.Description);
            }

            foreach (var property in CurrentRequest.RequestProperties)
            {
                // When in edit mode, just add the property, otherwise check for NotAvailable
                if (Mode != CardMode.View && Mode != CardMode.Copy)
                {
                    properties.Add(property);
                }
                else
                {
                    // Do not show properties which are NotAvailable, but if they are mandatory
                    // add them, so that they will be highlighted in red
                    if (!property.IsEmpty())
                    {
                        properties.Add(property);
                    }
                }
            }

            // The Request ID row is built here rather than taken from the request's property list,
            // and it shows RequestNumber.
            if (Mode == CardMode.View)
            {
                var idprop = new RequestProperty<string>()
                {
                    Name = "RequestID",
                    Caption = Translator.Translate("35748", "Request ID"),
                    DataType = DataType.String,
                    IsReadOnly = true
                };
                idprop.SetInitialValue(CurrentRequest.RequestNumber);
                properties.Add(idprop);
            }

            // Derived classes may filter, reorder or add to the list; what they return is what
            // gets drawn.
            properties = OnPrepareProperties(properties);

            this.CreateRequestCells(properties);
        }

        /// <summary>
        /// Receives the list built by RedrawFields and returns the list to draw; CreateRequestCells
        /// iterates the result directly.
        /// </summary>
        protected abstract List<IRequestProperty> OnPrepareProperties(List<IRequestProperty> properties);

        /// <summary>
        /// Creates the request cells.
        /// </summary>
        /// <param name="properties">Properties.</param>
        private void CreateRequestCells(IEnumerable<IRequestProperty> properties)
        {
            // Clears the bound list, redraws the signature bar, then builds one cell per property.
            // Outside View and Copy, the first matching rule picks the cell, in this order:
            // Signature, SecurityLevel, selection values, browseable, the Amount names, then the
            // data type. A property matching none gets no cell. For example, a String property
            // with selection values becomes a ComboCellModel because that check comes first.
            RequestFields.Clear();

            SignatureBar.RedrawSignature(CurrentRequest);

            // Custom field:
            // - Signature: makes a new control specifically for signature
            // - SecurityLevel
            if (Mode != CardMode.View && Mode != CardMode.Copy)
            {
                foreach (var property in properties)
                {
                    if ("Signature".Equals(property.Name))
                    {
                        // The signature gets no cell; SignatureBar shows it, and DoSave checks
                        // this property's IsMandatory.
                        _signatureProperty = property;
                    }
                    else if ("SecurityLevel".Equals(property.Name))
                    {
                        // The property must be a RequestProperty<int?>; the cast throws for any
                        // other type.
                        var cell = new SecurityLevelCellModel((RequestProperty<int?>)property);
                        RequestFields.Add(cell);
                    }
                    else if (property.SelectionValues.Count > 0)
                    {
                        var cell = new ComboCellModel(property);
                        RequestFields.Add(cell);
                    }
                    else if (property.IsBrowseable)
                    {
                        var cell = new EntityBrowserCellModel(property, CurrentRequest.RequestType, CurrentRequest.RequestId, this._requestRepository, _navigationService);
                        // Browser and amount cells report value changes through OnValueChanged,
                        // which redraws all cells.
                        cell.OnValueChanged = OnValueChanged;
                        RequestFields.Add(cell);
                    }
                    else if ("Amount".Equals(property.Name) ||
                             "AmountRealized".Equals(property.Name))
                    {
                        var cell = new AmountCellModel(property as RequestProperty<double?>, CurrentRequest.RequestType, CurrentRequest.RequestId, this._requestRepository, _navigationService, _locale, _page);
                        cell.OnValueChanged = OnValueChanged;
                        RequestFields.Add(cell);
                    }
                    else if (property.DataType == DataType.Bool)
                    {
                        var cell = new CheckViewCellModel((RequestProperty<bool>)property);
                        // Editable only when the user has rights on the property and it is not
                        // read-only.
                        cell.IsEnabled = !property.HasNoRights && !property.IsReadOnly;
                        RequestFields.Add(cell);
                    }
                    else if (property.DataType == DataType.String)
                    {
                        var cell = new TextCellModel(property);
                        RequestFields.Add(cell);
                    }
                    else if (property.DataType == DataType.Int ||
                               property.DataType == DataType.Double)
                    {
                        var cell = new NumericCellModel(property);
                        RequestFields.Add(cell);
                    }
                    else if (property.DataType == DataType.Date ||
                               property.DataType == DataType.Time)
                    {
                        var cell = new DateTimeCellModel(property);
                        RequestFields.Add(cell);
                    }
                }
            }
            else
            {
                // View
                foreach (var property in properties)
                {
                    // Null entries are skipped in this branch.
                    if (property == null)
                        continue;

                    if ("Signature".Equals(property.Name))
                    {
                        _signatureProperty = property;
                    }
                    else if (property.DataType == DataType.Bool)
                    {
                        var cell = new CheckViewCellModel((RequestProperty<bool>)property, true);
                        RequestFields.Add(cell);
                    }
                    else
                    {
                        // Every property that is neither the signature nor a Bool is shown with
                        // ValueCellModel.
                        var cell = new ValueCellModel(property);
                        RequestFields.Add(cell);
                    }
                }
            }
        }

        #endregion

        #region OnValueChanged
        /// <summary>
        /// Redraws every cell after a browser or amount value changes, so each cell reflects the
        /// current state; nothing happens while RequestFields is null.
        /// </summary>
        private void OnValueChanged(object sender, EventArgs eventArgs)
        {
            if (RequestFields != null)
            {
                foreach (var cell in RequestFields)
                {
                    cell.Redraw();
                }
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
