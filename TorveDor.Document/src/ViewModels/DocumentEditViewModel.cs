/*
 * Drives the screen that edits an existing document or creates a new one. It loads the document,
 * checking it out when the server offers that, builds the property cells, holds the rich text
 * body, and manages attachment uploads, previews and removal. OnInitialized decides between new
 * and existing from Parameter, then calls GetData, which stores the result in _document through
 * FillFields, then GetAttachments, and finally applies the tab and sidebar state from Parameter.
 * Save, actions and delete share the same guards: a running upload asks for confirmation, and
 * empty mandatory fields switch to the Info segment. AfterSave links attachments gathered for a
 * new document, cancels both repositories and navigates back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Helpers.Collections;
using CyveTix.Synergy.Controls.CellModels;
using CyveTix.Synergy.Controls.Controls.CellModels;
using CyveTix.Synergy.DataModels;
using CyveTix.Synergy.Repositories;
using TorveDor.Document.Controls.ViewModels;
using TorveDor.Document.Controls.Views;
using TorveDor.Document.Repositories;
using TorveDor.Document.Models;
using TorveDor.Document.Views;
using Calvetro.Plugin.MediaHandler;
using Calvetro.Plugin.MediaHandler.Abstractions;
using Telerik.XamarinForms.RichTextEditor;
using Xamarin.Essentials;
using Xamarin.Forms;
using TorveDor.Document.Constants;

namespace TorveDor.Document.ViewModels
{
    /// <summary>
    /// Passed to DocumentActionsContainerViewModel in the constructor as this instance;
    /// ActionBarAction is its public entry point for running a named document action.
    /// </summary>
    public class DocumentEditViewModel : BaseViewModel, IDocumentEditViewModel, IActionBarActions
    {
        private INavigationService _navigationService;
        private readonly ICoreApplicationInfo _applicationInfo;
        private readonly IDocumentRepository _documentRepository;
        private readonly IAttachmentRepository _attachmentRepository;
        private readonly IMedia _mediaHandler;
        private MediaPickerOptions _multiOptions;
        private PickMediaOptions _mediaOptions;
        private MediaType[] _allowedMediaTypes;
        /// <summary>
        /// Sheet offering camera, photo library, video library and files. CloseOnButtonTap is
        /// false, so the Add* handlers call Close on it themselves.
        /// </summary>
        private ActionSheet _uploadOptions;
        private TitlebarViewModel _titlebarViewModel;
        /// <summary>
        /// Set at the very end of OnInitialized; OnOrientationChanged waits for it before
        /// realigning the action panel, because the actions are drawn in GetData.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// The working copy of the document. FillFields sets it after loading, and DoAction
        /// replaces it with the server's result. Save, action, delete, status and rights code all
        /// read it.
        /// </summary>
        private TorveDor.Document.Models.Document _document;
        private DocumentEditParameter _parameter;
        private DocumentProperty<int?> _securityLevelField;
        private DocumentProperty<string> _titleField;
        private DocumentProperty<string> _bodyField;
        private IDocumentProperty _hidField;
        /// <summary>
        /// The rights and owner properties below are found by name in SetDocumentFields and kept
        /// out of the generic cell loop; CheckRightFields builds their cells on demand.
        /// </summary>
        private DocumentProperty<int?> _viewRightsType;
        private DocumentProperty<int?> _editRightsType;
        private DocumentProperty<int?> _editRightsTypeRoleLevel;
        private DocumentProperty<int?> _viewRightsTypeRoleLevel;
        private DocumentProperty<string> _viewRightsTypeValue;
        private DocumentProperty<string> _editRightsTypeValue;
        private DocumentProperty<string> _viewRightsTypeRoleRefPoint;
        private DocumentProperty<string> _editRightsTypeRoleRefPoint;
        private DocumentProperty<int?> _ownerField;
        private bool _isTakingPicture;
        private ComboCellModel _viewRightsCell = null;
        private ComboCellModel _editRightsCell = null;
        private IDocumentProperty _typeField;
        /// <summary>
        /// Null for a new document, otherwise the current document's id; passed to the entity
        /// browser cells built in SetDocumentFields.
        /// </summary>
        private Guid? _documentId;
        private ObservableCollection<BaseEntityCellModel> _documentFields;
        /// <summary>
        /// Snapshots taken in SetDocumentFields. BackButtonAsync compares the editor HTML and the
        /// current Subject value with them to decide whether leaving needs the changed-data prompt.
        /// </summary>
        private string _originalBody;
        private string _originalSubject;

        /// <summary>
        /// Cells shown on the Info segment. Every SetDocumentFields call replaces this with a new
        /// collection, and CheckRightFields then inserts and removes cells in place.
        /// </summary>
        public ObservableCollection<BaseEntityCellModel> DocumentFields
        {
            get { return _documentFields; }
            set
            {
                if (Equals(_documentFields, value)) return;
                _documentFields = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Navigation input: CurrentDocument for editing, DocumentType for creating, plus
        /// PrefillData, BackTo, SelectedTab and IsSideBarOpen. DoAction also writes the action
        /// result back into CurrentDocument.
        /// </summary>
        public DocumentEditParameter Parameter
        {
            get { return _parameter; }
            set
            {
                if (Equals(_parameter, value)) return;
                _parameter = value;
                OnPropertyChanged();
            }
        }

        public TitlebarViewModel Titlebar
        {
            get { return _titlebarViewModel; }
            set
            {
                if (Equals(_titlebarViewModel, value)) return;
                _titlebarViewModel = value;
                OnPropertyChanged();
            }
        }

        public IconLabelButtonViewModel CancelButton { get; }
        public DocumentActionsContainerViewModel ActionPanel { get; }
        public IconLabelButtonViewModel DeleteButton { get; }
        public IconLabelButtonViewModel SaveButton { get; private set; }
        public IconLabelButtonViewModel ActionsButton { get; }
        public IconLabelButtonViewModel SideBarButton { get; private set; }

        private bool _isAttachmentsVisible;

        public bool IsAttachmentsVisible
        {
            get { return _isAttachmentsVisible; }
            set
            {
                if (_isAttachmentsVisible == value) return;
                _isAttachmentsVisible = value;
                OnPropertyChanged();
            }
        }

        private bool _isPropertiesVisible;

        public bool IsPropertiesVisible
        {
            get { return _isPropertiesVisible; }
            set
            {
                if (_isPropertiesVisible == value) return;
                _isPropertiesVisible = value;
                OnPropertyChanged();
            }
        }

        private bool _isContentVisible;

        public bool IsContentVisible
        {
            get { return _isContentVisible; }
            set
            {
                if (_isContentVisible == value) return;
                _isContentVisible = value;
                OnPropertyChanged();
            }
        }

        private RichTextSource _documentBody;

        public RichTextSource DocumentBody
        {
            get { return _documentBody; }
            set
            {
                if (Equals(_documentBody, value)) return;
                _documentBody = value;
                OnPropertyChanged();
            }
        }

        private RadRichTextEditor _editor;

        public RadRichTextEditor Editor
        {
            get { return _editor; }
            set
            {
                if (Equals(_editor, value)) return;
                _editor = value;
                OnPropertyChanged();
            }
        }

        private Stream _addImageSource;

        public Stream AddImageSource
        {
            get { return _addImageSource; }
            set
            {
                if (Equals(_addImageSource, value)) return;
                _addImageSource = value;
                OnPropertyChanged();
            }
        }

        private Stream _deleteIcon;

        public Stream DeleteIcon
        {
            get { return _deleteIcon; }
            set
            {
                if (Equals(_deleteIcon, value)) return;
                _deleteIcon = value;
                OnPropertyChanged();
            }
        }

        private SegmentedBarViewModel _segmentedBarViewModel;

        public SegmentedBarViewModel Segments
        {
            get { return _segmentedBarViewModel; }
            set
            {
                if (Equals(_segmentedBarViewModel, value)) return;
                _segmentedBarViewModel = value;
                OnPropertyChanged();
            }
        }

        private SingleViewCellContainer _title;

        public SingleViewCellContainer Title
        {
            get { return _title; }
            set
            {
                if (Equals(_title, value)) return;
                _title = value;
                OnPropertyChanged();
            }
        }

        private bool _isActionBarVisible;

        public bool IsActionBarVisible
        {
            get { return _isActionBarVisible; }
            set
            {
                if (_isActionBarVisible == value) return;
                _isActionBarVisible = value;
                OnPropertyChanged();
            }
        }

        private RoundButtonViewModel _addAttachmentButton;

        public RoundButtonViewModel AddAttachmentButton
        {
            get { return _addAttachmentButton; }
            set
            {
                if (Equals(_addAttachmentButton, value)) return;
                _addAttachmentButton = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<AttachmentItem> _attachments;

        public ObservableCollection<AttachmentItem> Attachments
        {
            get { return _attachments; }
            set
            {
                if (Equals(_attachments, value)) return;
                _attachments = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Assigned from the view. UploadImageFromStream scrolls it to each new tile, so it has to
        /// be set before any upload starts.
        /// </summary>
        public CollectionView AttachmentsList { get; set; }

        /// <summary>
        /// Server attachment ids removed while a new document is being created.
        /// DeleteDocumentAttachments unlinks them after the first save and then clears the list.
        /// </summary>
        public List<Guid> AttachmentsToDelete { get; set; }

        private GridLength _sideBarColumn;

        public GridLength SideBarColumn
        {
            get { return _sideBarColumn; }
            set
            {
                if (EqualityComparer<GridLength>.Default.Equals(_sideBarColumn, value)) return;
                _sideBarColumn = value;
                OnPropertyChanged();
            }
        }

        private bool _isSideBarVisible;

        /// <summary>
        /// Also raises a change for MoreCommand. That getter builds a new Command on every read, so
        /// bindings fetch a fresh instance.
        /// </summary>
        public bool IsSideBarVisible
        {
            get { return _isSideBarVisible; }
            set
            {
                if (_isSideBarVisible == value) return;
                _isSideBarVisible = value;
                OnPropertyChanged("MoreCommand");
                OnPropertyChanged();
            }
        }

        private Stream _statusIcon;

        public Stream StatusIcon
        {
            get { return _statusIcon; }
            set
            {
                if (Equals(_statusIcon, value)) return;
                _statusIcon = value;
                OnPropertyChanged();
            }
        }

        public Stream CheckOutIcon => SvgIconLoader.GetStream(typeof(DocumentIcons), DocumentIcons.Checkout);

        public string CheckOutLabel => Translator.Translate("315", "Checked out").ToUpperInvariant();

        private string _statusLabel;

        public string StatusLabel
        {
            get { return _statusLabel; }
            set
            {
                if (string.Equals(_statusLabel, value, StringComparison.Ordinal)) return;
                _statusLabel = value;
                OnPropertyChanged();
            }
        }

        private bool _isCheckedOut;

        /// <summary>
        /// Raises changes for the two computed visibility properties below, which have no setters
        /// of their own.
        /// </summary>
        public bool IsCheckedOut
        {
            get { return _isCheckedOut; }
            set
            {
                if (_isCheckedOut == value) return;
                _isCheckedOut = value;
                OnPropertyChanged("IsSeparatorBetweenStatusVisible");
                OnPropertyChanged("IsStatusAreaVisible");
                OnPropertyChanged();
            }
        }

        private bool _isUniqueStatus;

        public bool IsUniqueStatus
        {
            get { return _isUniqueStatus; }
            set
            {
                if (_isUniqueStatus == value) return;
                _isUniqueStatus = value;
                OnPropertyChanged("IsSeparatorBetweenStatusVisible");
                OnPropertyChanged("IsStatusAreaVisible");
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Example: if a document has CheckedOutDate set and a status other than CheckedOut, both
        /// flags are true, so the status area and the separator both show. With only one flag true,
        /// the area shows without the separator.
        /// </summary>
        public bool IsSeparatorBetweenStatusVisible => IsCheckedOut && IsUniqueStatus;

        public bool IsStatusAreaVisible => IsUniqueStatus || IsCheckedOut;

    
    public Action<bool> EditorFocusChanged;

        /// <summary>
        /// Builds the buttons, commands, upload sheet and segment bar. No document data is loaded
        /// here; Parameter is first read in OnInitialized.
        /// </summary>
        public DocumentEditViewModel(
            IDocumentRepository documentRepository,
            IAttachmentRepository attachmentRepository,
            INavigationService navigationService,
            ICoreApplicationInfo applicationInfo)
        {
            // Assigned first, although it is declared further down, so the list exists before any
            // upload can complete and add ids to it.
            _uploadedAttachments = new List<string>();

            _navigationService = navigationService;
            _applicationInfo = applicationInfo;
            _attachmentRepository = attachmentRepository;
            _documentRepository = documentRepository;
            // The media plugin's shared instance. OnInitialized awaits its Initialize call before
            // any picker is used.
            _mediaHandler = CrossMedia.Current;

            this.AnalyticsScreenName = "EditDocumentCard";

            // Setting up upload options
            _uploadOptions = new ActionSheet();
            _uploadOptions.Caption = Translator.Translate("8343", "Add");
            _uploadOptions.CloseOnButtonTap = false;
            _uploadOptions.Buttons.Add(new ActionSheetItem("camera", Translator.Translate("40549", "Camera"), SvgIconLoader.GetStream(CoreIcons.Camera)));
            _uploadOptions.Buttons.Add(new ActionSheetItem("library", Translator.Translate("40548", "Photo library"), SvgIconLoader.GetStream(CoreIcons.Folder)));
            // Reuses the photo library caption with the translated videos caption added in
            // parentheses. The videolibrary identifier routes to AddFromLibrary(true).
            _uploadOptions.Buttons.Add(new ActionSheetItem("videolibrary", Translator.Translate("40548", "Photo library") + " (" + Translator.Translate("991001", "Videos") + ")", SvgIconLoader.GetStream(CoreIcons.Video)));
            _uploadOptions.Buttons.Add(new ActionSheetItem("files", Translator.Translate("5888", "Files"), SvgIconLoader.GetStream(CoreIcons.PaperClip)));
            // Taps are dispatched by identifier in Overlay_ActionCompleted.
            _uploadOptions.ButtonTapped += Overlay_ActionCompleted;

            // Setting buttons
            SaveCommand = new Command(HandleSaveCommand);
            CancelCommand = new Command(HandleCancelCommand);
            DeleteCommand = new Command(HandleDeleteCommand);
            ActionsCommand = new Command(HandleActionsCommand);

            // Placed in the title bar only for servers below DocumentFlowMinimalVersion, and
            // hidden when a new document is created.
            this.DeleteButton = new IconLabelButtonViewModel(
                SvgIconLoader.GetStream(CoreIcons.Delete),
                Translator.Translate("16636", "Delete"),
                false,
                true,
                false, false, false)
            {
                Command = this.DeleteCommand
            };
            CancelButton = new IconLabelButtonViewModel(
                SvgIconLoader.GetStream(CoreIcons.Cancel),
                Translator.Translate("1021", "Cancel"))
            { Command = CancelCommand };
            ActionsButton = new IconLabelButtonViewModel(
                SvgIconLoader.GetStream(CoreIcons.VerticalDots),
                "", false, true, false, false, false)
            {
                Command = ActionsCommand
            };
            SaveButton = new IconLabelButtonViewModel(
                SvgIconLoader.GetStream(CoreIcons.OK),
                Translator.Translate("24522", "Save"))
            {
                Command = SaveCommand
            };

            // Takes MoreCommand's value at this moment. Later reads of MoreCommand create other
            // Command instances, but all of them call HandleMoreCommand.
            SideBarButton = new IconLabelButtonViewModel
              (SvgIconLoader.GetStream(typeof(DocumentIcons), DocumentIcons.OpenSideBar), "")
            {
                Command = MoreCommand
            };

            // Receives this view model and the application info. GetData sets the panel's mode and
            // redraws it from _document.
            this.ActionPanel = new DocumentActionsContainerViewModel(this, _applicationInfo);

            AddImageSource = SvgIconLoader.GetStream(CoreIcons.Plus);
            AddImageCommand = new Command(HandleAddCommand);
            AttachmentSelectedCommand = new Command<object>(HandleAttachmentSelectedCommand);

            this.IsNavigationBarVisible = false;
            this.Titlebar = new TitlebarViewModel(Translator.Translate("25319", "Edit"), true, false);
            this.DeleteIcon = SvgIconLoader.GetStream(CoreIcons.Delete);

            this.Segments = new SegmentedBarViewModel();
            // Captions are hidden on phones. On tablets, OnOrientationChanged later shows them
            // only in landscape.
            this.Segments.ShowHideCaptions(!Device.Idiom.Equals(TargetIdiom.Phone));
            this.Segments.SelectionChanged += Segments_SelectionChanged;

            this.AttachmentsToDelete = new List<Guid>();

            // Shares AddImageCommand with the plus image, so both go through the permission check
            // in HandleAddCommand.
            this.AddAttachmentButton = new RoundButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Plus), true, false) { Command = AddImageCommand };


            // Prepping media stuff
            this.InitMedia();
        }

        private List<string> _uploadedAttachments;

        #region Segments handling

        /// <summary>
        /// Shows exactly one of the body, attachments and properties panes for the chosen segment.
        /// A null sender marks a call from code, which skips the analytics event. If Attachments is
        /// chosen for a document without attachment support, the Info pane is shown instead and its
        /// fields are rebuilt.
        /// </summary>
        private void Segments_SelectionChanged(object sender, int e)
        {
            switch (e)
            {
                // Body
                case (int)SegmentNames.Body:
                    if (sender != null)
                        AnalyticsCore.SendEvent(this.AnalyticsScreenName, "BodySegmentTapped");

                    IsAttachmentsVisible = false;
                    IsPropertiesVisible = false;
                    IsContentVisible = true;
                    break;
                // Attachments
                case (int)SegmentNames.Attachments:
                    if (sender != null)
                        AnalyticsCore.SendEvent(this.AnalyticsScreenName, "AttachmentsSegmentTapped");

                    if (_document != null && _document.UseAttachments)
                    {
                        IsAttachmentsVisible = true;
                        IsPropertiesVisible = false;
                        IsContentVisible = false;
                    }
                    else
                    {
                        IsAttachmentsVisible = false;
                        IsPropertiesVisible = true;
                        IsContentVisible = false;
                        // Prefers Parameter.CurrentDocument, which DoAction keeps current, and
                        // falls back to _document when creating.
                        SetDocumentFields(Parameter.CurrentDocument ?? _document);
                    }

                    break;
                // Info / Properties
                case (int)SegmentNames.Properties:
                    if (sender != null)
                        AnalyticsCore.SendEvent(this.AnalyticsScreenName, "InfoSegmentTapped");

                    IsAttachmentsVisible = false;
                    IsPropertiesVisible = true;
                    IsContentVisible = false;
                    // Rebuilding on each visit recreates all cells from the current property
                    // values. This includes the rights cells, which CheckRightFields adds again
                    // without clearing values.
                    SetDocumentFields(Parameter.CurrentDocument ?? _document);
                    break;
            }
        }

        #endregion

        #region Backbutton overrides

        /// <summary>
        /// Decides how leaving the editor behaves. The editor HTML is fetched first because the
        /// change check uses it. With uploads running the user must confirm; answering No keeps the
        /// page open and the uploads running. Changes to the body or Subject go to the base class's
        /// changed-data prompt; otherwise the page closes. Both repositories are cancelled only on
        /// the confirmed-upload path.
        /// </summary>
        public async Task BackButtonAsync()
        {
            string newValue = await this.Editor.GetHtmlAsync();
            if (this.Attachments.Any(a => a.IsUploading))
            {
                string text = Translator.TranslateToDo("Upload in progress, you may lose data if you save now. Are you sure?");
                var yesno = await Utilities.ShowDialog(Translator.TranslateToDo("Cancel upload"), text ?? "", Translator.Translate("1014", "Yes"), Translator.Translate("1015", "No"));
                if (yesno)
                {
                    // Comparison is ordinal, so any difference in the HTML string counts as a
                    // change.
                    if (!string.Equals(_originalBody, newValue) || !string.Equals(_originalSubject, _titleField?.Value))
                    {
                        base.ShowChangedMessageOnBackButtonPress(_navigationService);
                        _attachmentRepository.Cancel();
                        _documentRepository.Cancel();
                    }
                    else
                    {
                        _attachmentRepository.Cancel();
                        _documentRepository.Cancel();
                        await _navigationService.GoBack();
                    }
                }
            }
            else if (!string.Equals(_originalBody, newValue) || !string.Equals(_originalSubject, _titleField?.Value))
            {
                base.ShowChangedMessageOnBackButtonPress(this._navigationService);
            }
            else
                await _navigationService.GoBack();
        }

        #endregion

        /// <summary>
        /// Requests cancellation of pending attachment and document calls when the view is
        /// destroyed, before the base cleanup runs.
        /// </summary>
        public override void OnViewDestroyed()
        {
            _attachmentRepository?.Cancel();
            _documentRepository?.Cancel();
            base.OnViewDestroyed();
        }

        #region Handling of image from camera or library

        /// <summary>
        /// Only one identifier can match, so a tap opens at most one picker. Unknown identifiers do
        /// nothing.
        /// </summary>
        private void Overlay_ActionCompleted(string identifier, object arg2, object arg3)
        {
            if ("camera".Equals(identifier, StringComparison.OrdinalIgnoreCase))
                AddFromCamera();
            else if ("library".Equals(identifier, StringComparison.OrdinalIgnoreCase))
                AddFromLibrary();
            else if ("videolibrary".Equals(identifier, StringComparison.OrdinalIgnoreCase))
                AddFromLibrary(true);

            if ("files".Equals(identifier, StringComparison.OrdinalIgnoreCase))
                AddFromFiles();
        }

        /// <summary>
        /// Prepares the picker options once: any media type for file picking, and a photo picker at
        /// compression quality 70 with translated captions, image rotation and metadata kept.
        /// </summary>
        private void InitMedia()
        {
            _allowedMediaTypes = new MediaType[] { CrossMedia.Current.MediaType.Any };
            _mediaOptions = new CustomPickMediaOptions(null)
            {
                CompressionQuality = 70,
                AddButtonText = Translator.Translate("8343", "Add"),
                CancelButtonText = Translator.Translate("1021", "Cancel"),
                AlbumSegmentText = Translator.Translate("6566399", "Albums"),
                PhotosSegmentText = Translator.Translate("656640", "Photos"),
                SelectedItemsText = Translator.Translate("656638", "Selected photos"),
                SelectItemsText = Translator.Translate("54673", "Select photos")
            };
            _mediaOptions.RotateImage = true;
            _mediaOptions.SaveMetaData = true;
        }

        #endregion
        #region Document actions

        /// <summary>
        /// Runs a named document action. The upload guard runs first, then the mandatory-field
        /// check, which Delete and Archive skip; open popups are closed before any request. Delete
        /// removes the document and leaves through AfterSave. Other actions copy the editor HTML
        /// into _document and call DoAction. Checkin and Checkout keep the page open and reload
        /// data and attachments; every other successful action leaves through AfterSave.
        /// </summary>
        public async void ActionBarAction(DocumentAction action, bool goBackAfterwards = false)
        {
            if (Attachments.Any(a => a.IsUploading))
            {
                string text = Translator.TranslateToDo("Upload in progress, you may lose data if you save now. Are you sure?");
                var yesno = await Utilities.ShowDialog(Translator.TranslateToDo("Cancel upload"), text ?? "",
                    Translator.Translate("1014", "Yes"),
                    Translator.Translate("1015", "No"));
                if (yesno)
                {
                    _attachmentRepository.Cancel();
                }
                else
                {
                    return;
                }
            }

            var mandatoryFields = EmptyMandatoryFieldsCount();

            // Example: with Subject empty and one other mandatory field empty, the count is 2, so
            // the Info tab shows a counter of 2, gets selected, and the sidebar opens before the
            // message appears.
            if (!action.Name.Equals("Delete") && !action.Name.Equals("Archive") && mandatoryFields > 0)
            {
                var propertiesTab = Segments.Segments.FirstOrDefault(x => x.Identifier == (int)SegmentNames.Properties);
                if (propertiesTab != null)
                {
                    propertiesTab.HasCounter = true;
                    propertiesTab.UnreadCount = mandatoryFields;
                    Segments.SelectSegment((int)SegmentNames.Properties);
                    // A non-null sender makes the switch also send its segment analytics event.
                    Segments_SelectionChanged(this, 2);
                    this.OpenCloseSideBar(true);
                }

                await Utilities.ShowMessage(Translator.Translate("41573","Fill in mandatory field(s)"));
                return;
            }

            var actionName = action.Name;

            AnalyticsCore
                .SendEvent(this.AnalyticsScreenName, $"{actionName}Tapped");

            // Closes open popups, such as the actions flyout from HandleActionsCommand, before any
            // network call.
            await _navigationService.CloseAllPopups();

            if (actionName.Equals("Delete"))
            {
                if (await _documentRepository.DeleteDocument(_document.Id))
                {
                    CyveTix.App.Helpers.NotificationService.ShowNotificationBarOnly(Translator.TranslateToDo("Deleted successfully"), "", 0);
                    await AfterSave(Parameter.CurrentDocument, false, "Delete");
                }
            }
            else
            {
                // The editor holds the live body, so its HTML is copied into the model before the
                // action posts the properties.
                _document.Body = await Editor.GetHtmlAsync();

                // Computed before DoAction runs. DoAction overwrites Parameter.CurrentDocument,
                // and a new document would then look like an existing one.
                bool isNew = Parameter.CurrentDocument == null && Parameter.DocumentType != null;

                var documentBeforeAction = _document;
                await DoAction(actionName, _document.Properties, goBackAfterwards);
                // DoAction replaces _document only when the request succeeds.
                if (ReferenceEquals(_document, documentBeforeAction))
                    return;

                if (!actionName.Equals("Checkin") && !actionName.Equals("Checkout"))
                {
                    // Parameter.CurrentDocument now holds DoAction's result, so AfterSave
                    // registers the document and links attachments against the server's id.
                    await AfterSave(Parameter.CurrentDocument, isNew, actionName);
                }
                else
                {
                    // Checkin and Checkout keep the user on the page. The mandatory counter is
                    // cleared, then the document and attachments are reloaded; GetData checks the
                    // document out again if the reloaded document offers Checkout.
                    var infoTab = Segments.Segments.FirstOrDefault(x => x.Identifier == (int)SegmentNames.Properties);
                    if (infoTab != null)
                        infoTab.HasCounter = false;

                    await GetData();
                    await GetAttachments();
                }
            }
        }
        #endregion
        #region Commands

        public ICommand MoreCommand => new Command(HandleMoreCommand);
        /// <summary>
        /// Toggles the sidebar, and reports open or close to analytics according to the state
        /// before the toggle.
        /// </summary>
        private void HandleMoreCommand()
        {
            if (!IsSideBarVisible)
                AnalyticsCore.SendEvent(this.AnalyticsScreenName, $"OpenSideBarTapped");
            else
                AnalyticsCore.SendEvent(this.AnalyticsScreenName, $"CloseSideBarTapped");

            this.OpenCloseSideBar(!IsSideBarVisible);
        }

        private ICommand _deleteImageCommand;

        public ICommand DeleteImageCommand
        {
            get { return _deleteImageCommand; }
            set
            {
                if (Equals(_deleteImageCommand, value)) return;
                _deleteImageCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Removes an attachment tile. A running upload is cancelled by its temporary MessageId.
        /// For a new document, the server id is queued in AttachmentsToDelete and dropped from
        /// _uploadedAttachments, so AfterSave does not link it. For an existing document it is
        /// unlinked at once, and any error is ignored. The counter on the segment at position 1 is
        /// then refreshed.
        /// </summary>
        private async void HandleDeleteImageCommand(AttachmentItem e)
        {
            AnalyticsCore.SendEvent(this.AnalyticsScreenName, $"DeleteAttachmentTapped");

            Attachments.Remove(e);

            if (e.IsUploading)
            {
                // Guid.Empty means no temporary id was set. Tiles created in UploadImageFromStream
                // get a new one, but tiles loaded by GetAttachments do not.
                if (!e.MessageId.Equals(Guid.Empty))
                {
                    _attachmentRepository.Cancel(e.MessageId);
                }
            }

            if (Parameter.CurrentDocument == null)
            {
                if (!e.AttachmentId.Equals(Guid.Empty))
                {
                    this.AttachmentsToDelete.Add(e.AttachmentId);
                }
                if (_uploadedAttachments.Contains(e.AttachmentId.ToString()))
                {
                    _uploadedAttachments.Remove(e.AttachmentId.ToString());
                }
            }
            else
            {
                try
                {
                    await _documentRepository.UnlinkAttachment(e.AttachmentId);
                }
                catch (Exception)
                {

                }
            }

            MessagingCenter.Instance.Send(this, "NotesRefresh");

            Segments.Segments[1].UnreadCount = Attachments.Count;
        }

        /// <summary>
        /// Requires both camera and storage permission, even when the user only wants files.
        /// Otherwise a message is shown and false is returned.
        /// </summary>
        private async Task<bool> AskPermissions()
        {
            var cameraStatus = await PermissionHelper.CheckPermision(PermissionType.Camera);
            var storageStatus = await PermissionHelper.CheckPermision(PermissionType.Storage);

            if (cameraStatus & storageStatus)
                return true;

            await Utilities.ShowMessage(Translator.NonTranslate("To be able to upload images to Synergy Enterprise from the camera or the library, we will need camera permissions. Please provide permissions in Device->Settings->App"));
            return false;
        }

        private ICommand _addImageCommand;

        public ICommand AddImageCommand
        {
            get { return _addImageCommand; }
            set
            {
                if (Equals(_addImageCommand, value)) return;
                _addImageCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The add sheet opens only after AskPermissions succeeds.
        /// </summary>
        private async void HandleAddCommand()
        {
            if (await AskPermissions())
            {
                _uploadOptions?.Show();

                AnalyticsCore
                        .SendEvent(this.AnalyticsScreenName, $"AddAttachmentTapped");
            }
        }

        private ICommand _attachmentSelectedCommand;

        public ICommand AttachmentSelectedCommand
        {
            get { return _attachmentSelectedCommand; }
            set
            {
                if (Equals(_attachmentSelectedCommand, value)) return;
                _attachmentSelectedCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Opens a tapped attachment. OneDrive and virtual documents with a URL open in the system
        /// launcher. Other items reuse the bytes of LoadPreviewTask, awaiting it if the download is
        /// still running. Freshly uploaded tiles have no preview task, so their in-memory image is
        /// used instead. The cast holds for images built with ImageSource.FromStream, which both
        /// loaders here use.
        /// </summary>
        private async void HandleAttachmentSelectedCommand(object noteItem)
        {
            if (noteItem is AttachmentItem item)
            {
                if ((item.AttachmentType == AttachmentType.OneDrive || item.AttachmentType == AttachmentType.VirtualDoc)
                    && !string.IsNullOrEmpty(item.AttachmentURL))
                {
                    await Launcher.OpenAsync(new Uri(item.AttachmentURL));
                    AnalyticsCore
                            .SendEvent(this.AnalyticsScreenName, $"VirtualDocumentEditTapped");
                }
                else
                {
                    AnalyticsCore
                            .SendEvent(this.AnalyticsScreenName, "AttachmentSelected");
                    if (item.LoadPreviewTask != null)
                    {
                        FileHelper.LaunchFile(await item.LoadPreviewTask, item.AttachmentFileName);
                    }
                    else
                    {
                        if (item.Image != null)
                        {
                            // The image stream is copied into a byte array because LaunchFile
                            // takes bytes, as in the preview path above.
                            var bytes = await((StreamImageSource)item.Image).Stream(CancellationToken.None);
                            byte[] imageBytes;
                            using (var ms = new MemoryStream())
                            {
                                bytes.CopyTo(ms);
                                imageBytes = ms.ToArray();
                            }

                            FileHelper.LaunchFile(imageBytes, item.AttachmentFileName);
                        }
                    }
                }
            }
        }

        public ICommand ActionsCommand { get; }
        /// <summary>
        /// Realigns the panel before showing it as a transparent flyout.
        /// </summary>
        private void HandleActionsCommand()
        {
            this.ActionPanel.AlignActions();
            _navigationService.ShowTransparentFlyout<IDocumentActionsPopupViewModel>(this.ActionPanel);
            AnalyticsCore.SendEvent(this.AnalyticsScreenName, $"ActionsButtonTapped");
        }

        public ICommand CancelCommand { get; }
        /// <summary>
        /// BackButtonAsync is started without being awaited, so the tap returns at once and the
        /// prompt logic runs by itself.
        /// </summary>
        private void HandleCancelCommand()
        {
            AnalyticsCore.SendEvent(this.AnalyticsScreenName, $"CancelTapped");
            BackButtonAsync();
        }
        public ICommand SaveCommand { get; }
        /// <summary>
        /// Default save path. After the upload guard and the mandatory check, the editor HTML goes
        /// into _document. If the document offers Checkin, the user chooses between checking in and
        /// a plain SaveDocument. Either result goes to AfterSave. IsLoading is set before the
        /// mandatory check and cleared in finally, so it is also reset on the early return.
        /// </summary>
        private async void HandleSaveCommand()
        {
            AnalyticsCore.SendEvent(this.AnalyticsScreenName, $"SaveTapped");

            if (Attachments.Any(a => a.IsUploading))
            {
                string text = Translator.TranslateToDo("Upload in progress, you may lose data if you save now. Are you sure?");
                var yesno = await Utilities.ShowDialog(Translator.TranslateToDo("Cancel upload"), text ?? "", Translator.Translate("1014", "Yes"), Translator.Translate("1015", "No"));
                if (yesno)
                {
                    _attachmentRepository.Cancel();
                }
                else
                {
                    return;
                }
            }
            this.IsLoading = true;
            try
            {
                var mandatoryFields = EmptyMandatoryFieldsCount();
                if (mandatoryFields > 0)
                {
                    var propertiesTab = Segments.Segments.FirstOrDefault(x => x.Identifier == (int)SegmentNames.Properties);
                    if (propertiesTab != null)
                    {
                        propertiesTab.HasCounter = true;
                        propertiesTab.UnreadCount = mandatoryFields;
                        Segments.SelectSegment((int)SegmentNames.Properties);
                        Segments_SelectionChanged(this, 2);
                    }
                    this.OpenCloseSideBar(true);
                    await Utilities.ShowMessage(Translator.Translate("41573", "Fill in mandatory field(s)"));
                    return;
                }
                this._document.Body = await this.Editor.GetHtmlAsync();

                // Captured before saving; AfterSave uses it to decide whether attachments gathered
                // during creation must be linked to the new id.
                var isNew = Parameter.CurrentDocument == null && Parameter.DocumentType != null;
                var checkin = false;
                if (_document.Actions.Any(a => a.Name.Equals("Checkin")))
                {
                    checkin = await Utilities.ShowDialog(Translator.Translate("10217", "Saving"),
                    Translator.Translate("35771", "Check in document?"), Translator.Translate("1014", "Yes"), Translator.Translate("1015", "No"));
                }

                // This is the default save/create or checkin.
                TorveDor.Document.Models.Document result;
                if (checkin)
                {
                    // Checking in sends the document's properties through DoAction instead of
                    // SaveDocument.
                    result = await _documentRepository.DoAction(_document.Id, _document.Type.Value, "Checkin", _document.Properties);
                }
                else
                {
                    result = await _documentRepository.SaveDocument(_document);
                }

                // Unlike ActionBarAction, the result is passed on directly and
                // Parameter.CurrentDocument is left as it was.
                await AfterSave(result, isNew, "Save");
            }
            catch (Exception error)
            {
                await Utilities.HandleException(error);
            }
            finally
            {
                this.IsLoading = false;
            }
        }

        /// <summary>
        /// Finishes a save, action or delete. It registers the document as opened, links and
        /// unlinks attachments gathered while creating, broadcasts NotesRefresh, cancels both
        /// repositories and navigates. A BackTo target takes precedence; Delete and Archive go back
        /// two pages; anything else goes back one.
        /// </summary>
        private async Task AfterSave(TorveDor.Document.Models.Document result, bool isNew, string actionName)
        {
            _documentRepository.RegisterDocumentOpened(result.Id.ToString());

            // Only new documents need this step. For existing documents, each upload is linked
            // when it finishes, or the document id is passed to UploadMultipleAttachments.
            if (isNew)
            {
                await this.SaveDocumentAttachments(result.Id);
                await this.DeleteDocumentAttachments();
            }

            MessagingCenter.Instance.Send(this, "NotesRefresh");
            _documentRepository.Cancel();
            _attachmentRepository.Cancel();

            if (this.Parameter.BackTo != null)
            {
                await _navigationService.GoBackTill(Parameter.BackTo, false);
            }
            else if (actionName.Equals("Delete") || actionName.Equals("Archive"))
            {
                await _navigationService.GoBack(2);
            }
            else
            {
                await _navigationService.GoBack();
            }
        }

        public ICommand DeleteCommand { get; }

        private TextCellModel _titleCell;

        public TextCellModel TitleCell
        {
            get
            {
                return _titleCell;
            }
            set
            {
                if (object.Equals(_titleCell, value)) return;
                _titleCell = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Title bar delete, which is shown only for older servers. It asks for confirmation,
        /// deletes through the repository, broadcasts NotesRefresh and goes back two pages without
        /// going through AfterSave.
        /// </summary>
        private async void HandleDeleteCommand()
        {
            AnalyticsCore.SendEvent(this.AnalyticsScreenName, $"DeleteTapped");

            var result = await Utilities.ShowDialog(
                Translator.Translate("16636", "Delete"),
                Translator.TranslateToDo("Are you sure you want to delete this document?"),
                Translator.Translate("1014", "YES"),
                Translator.Translate("1015", "No"));

            if (result)
            {
                this.IsLoading = true;

                try
                {
                    await _documentRepository?.DeleteDocument(_document.Id);
                    MessagingCenter.Instance.Send(this, "NotesRefresh");
                    //Close document
                    await _navigationService.GoBack(2);
                }
                catch (Exception error)
                {
                    await Utilities.HandleException(error);
                }
                finally
                {
                    this.IsLoading = false;
                }
            }
        }

        #endregion Actions

        #region Overrides

        /// <summary>
        /// Returns true without waiting for BackButtonAsync, which decides by itself whether to
        /// navigate back.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            BackButtonAsync();
            return true;
        }

        protected override void OnViewIsAppearing(object sender, EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);
        }

        /// <summary>
        /// Builds the title bar according to server version, loads data and attachments, and sets
        /// up the segments. For an existing document, the Attachments segment is added before
        /// GetData. For a new one it is added afterwards, because UseAttachments is known only once
        /// OpenNewDocument has returned. Parameter's SelectedTab and IsSideBarOpen are applied last
        /// and override the default Body selection.
        /// </summary>
        protected override async void OnInitialized()
        {
            base.OnInitialized();
            this.IsLoading = true;

            if (_applicationInfo.ServerVersion < DocumentConstants.DocumentFlowMinimalVersion)
            {
                // Older servers: Delete and Save appear for a new document, or when the document
                // offers exactly one Save action.
                if (this.Parameter.CurrentDocument == null ||
                    this.Parameter.CurrentDocument.Actions.Count(a => a.Name.Equals("Save")) == 1)
                {
                    this.Titlebar.AddRightButton(this.DeleteButton);
                    this.Titlebar.AddRightButton(this.SaveButton);
                }
            }
            else
            {
                // Tablets toggle the sidebar from the title bar; phones open the actions flyout
                // instead.
                if (!Device.Idiom.Equals(TargetIdiom.Phone))
                    this.Titlebar?.AddRightButton(SideBarButton);
                else
                    this.Titlebar?.AddRightButton(ActionsButton);
                this.Titlebar.AddRightButton(this.SaveButton);
            }

            // Must finish before any picker in the upload handlers is used.
            await _mediaHandler.Initialize();

            // Start off with an empty list, this will be replaced 
            this.Attachments = new ObservableRangeCollection<AttachmentItem>();

            // We're now checking whether there are segments that currently exist.
            // We don't want to re-add segments every time this view is resumed.
            var addSegments = true;

            if (this.Segments.Segments.Count > 0)
            {
                // We do not need to add the segments again as they already exist.
                // This wil be triggered when a dialog or other transparent flyout is shown and hidden again.
                addSegments = false;
            }

            // This method adds the Body segment only on phones, and selects it before any data
            // loads.
            if (Device.Idiom.Equals(TargetIdiom.Phone))
            {
                this.Segments.AddSegment((int)SegmentNames.Body, Translator.Translate("39284", "Body"), SvgIconLoader.GetStream(CoreIcons.Document));
                this.Segments.SelectSegment((int)SegmentNames.Body);

                this.Segments_SelectionChanged(null, (int)SegmentNames.Body);
            }

            if (this.Parameter.CurrentDocument != null)
            {
                // Editing existing document
                base.AnalyticsScreenName = "EditDocument";

                if (addSegments && this.Parameter.CurrentDocument.UseAttachments)
                {
                    this.Segments.AddSegment((int)SegmentNames.Attachments, Translator.Translate("445", "Attachments"), SvgIconLoader.GetStream(CoreIcons.PaperClip), (Color)Xamarin.Forms.Application.Current.Resources["SecundaryAccentColor"], (Color)Xamarin.Forms.Application.Current.Resources["ButtonForeground"], true);

                    // Tablets start on Attachments for an existing document, although
                    // Parameter.SelectedTab below overrides this.
                    if (!Device.Idiom.Equals(TargetIdiom.Phone))
                    {
                        this.Segments.SelectSegment((int)SegmentNames.Attachments);
                        this.Segments_SelectionChanged(null, (int)SegmentNames.Attachments);
                    }
                }

                await GetData();
                // GetData clears IsLoading when it finishes, so the flag is raised again for the
                // attachment load.
                this.IsLoading = true;
                await GetAttachments();
            }
            else if (this.Parameter.DocumentType != null)
            {
                // Adding new document
                base.AnalyticsScreenName = "NewDocument";

                this.Titlebar.Title = Translator.Translate("39573", "New Document");
                DeleteButton.ControlVisible = false;

                await GetData();

                // UseAttachments comes from the freshly opened document, so this check has to
                // follow GetData.
                if (addSegments && _document != null && _document.UseAttachments)
                {
                    this.Segments.AddSegment((int)SegmentNames.Attachments, Translator.Translate("445", "Attachments"), SvgIconLoader.GetStream(CoreIcons.PaperClip), (Color)Xamarin.Forms.Application.Current.Resources["SecundaryAccentColor"], (Color)Xamarin.Forms.Application.Current.Resources["ButtonForeground"], true);
                }

                await this.GetAttachments();
            }

            if (addSegments)
            {
                // Info is offered only from DocumentFlowMinimalVersion on, the same limit below
                // which SetDocumentFields builds no cells.
                if (_applicationInfo.ServerVersion >= DocumentConstants.DocumentFlowMinimalVersion)
                {
                    this.Segments.AddSegment((int)SegmentNames.Properties, Translator.Translate("4637", "Info"), SvgIconLoader.GetStream(CoreIcons.CircleInfo));
                }
            }

            if (addSegments)
            {
                this.Segments.SelectSegment((int)SegmentNames.Body);
            }

            // Applied after the default Body selection, so SelectedTab and IsSideBarOpen decide
            // the final state. The switch is called with a null sender, so no analytics event is
            // sent.
            if (this.Parameter != null)
            {
                this.Segments.SelectSegment(this.Parameter.SelectedTab);
                OpenCloseSideBar(this.Parameter.IsSideBarOpen);
                this.Segments_SelectionChanged(null, this.Parameter.SelectedTab);
            }
            this.IsLoading = false;
            _isInitialized = true;
        }

        /// <summary>
        /// Only the attachment repository is cancelled here; document calls are not touched.
        /// </summary>
        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            _attachmentRepository?.Cancel();
        }

        /// <summary>
        /// On tablets, the action panel spans 3 columns in landscape and 2 in portrait, and segment
        /// captions show only in landscape. Phones use 4 and 3 columns.
        /// </summary>
        public override void OnOrientationChanged(Orientation orientation)
        {
            base.OnOrientationChanged(orientation);
            if (!Device.Idiom.Equals(TargetIdiom.Phone))
            {
                this.ActionPanel.ColumnSpan = orientation == Orientation.LandScape ? 3 : 2;
                this.Segments?.ShowHideCaptions(orientation == Orientation.LandScape);
            }
            else
            {
                this.ActionPanel.ColumnSpan = orientation == Orientation.LandScape ? 4 : 3;
            }

            if (_isInitialized)
                this.ActionPanel.AlignActions();
        }

        #endregion

        #region Data Handling

        /// <summary>
        /// Derives the status display from _document, so it runs after FillFields or DoAction.
        /// IsUniqueStatus is true for every status except CheckedOut. Draft and Active set an icon;
        /// other statuses keep the previous icon. IsCheckedOut depends on CheckedOutDate, not on
        /// Status.
        /// </summary>
        private void RedrawStatus()
        {
            this.IsUniqueStatus = _document.Status != (int)DocumentStatus.CheckedOut;
            
            if (_document.Status == (int)DocumentStatus.Draft)
            {
                StatusIcon = SvgIconLoader.GetStream(typeof(DocumentIcons), DocumentIcons.Draft);
            }
            else if (_document.Status == (int)DocumentStatus.Active)
            {
                StatusIcon = SvgIconLoader.GetStream(CoreIcons.OK);
            }
            
            this.StatusLabel = _document.StatusDescription.ToUpperInvariant();
            this.IsCheckedOut = _document.CheckedOutDate != null;
        }

        /// <summary>
        /// Unlinks the queued ids concurrently. If any unlink throws, the exception reaches the
        /// caller and the list is not cleared.
        /// </summary>
        private async Task DeleteDocumentAttachments()
        {
            await Task.WhenAll(this.AttachmentsToDelete.Select(async attachmentId => await _documentRepository.UnlinkAttachment(attachmentId)));

            this.AttachmentsToDelete.Clear();
        }

        /// <summary>
        /// Links uploads to a document created on this screen. From server version 267.1, every id
        /// gathered in _uploadedAttachments is sent in one link request. Earlier servers link each
        /// item that still holds an upload task, one at a time by MessageId, and the tasks are then
        /// cleared so a later call skips those items.
        /// </summary>
        private async Task SaveDocumentAttachments(Guid documentId)
        {
            if (Attachments != null)
            {
                var tasks = new List<string>();
                if (_applicationInfo.ServerVersion >= 267.1)
                {
                    tasks = _uploadedAttachments;
                    if (_applicationInfo.ServerVersion >= 267.1)
                    {
                        await this._attachmentRepository.LinkAttachmentsToDocument(
                            new DataModels.AttachmentLinkPostData()
                            {
                                attachmentIds = tasks,
                                entityId = documentId.ToString()
                            });
                    }
                }
                else
                {
                    // Items that still hold an upload task or fast-upload task are the ones not
                    // yet linked.
                    var attachments = Attachments.Where(attachment => attachment.UploadTask != null || attachment.FastUploadTask != null).ToList();

                    foreach (var attachment in attachments)
                    {
                        await SaveDocumentAttachment(documentId, attachment);
                        attachment.UploadTask = null;
                        attachment.FastUploadTask = null;
                    }
                }
            }
        }

        /// <summary>
        /// The tile shows as busy only while the link request is running.
        /// </summary>
        private async Task SaveDocumentAttachment(Guid documentId, AttachmentItem attachment)
        {
            attachment.IsUploading = true;
            attachment.IsLoading = true;
            await _documentRepository.LinkAttachment(documentId, attachment.MessageId, attachment.AttachmentFileName, attachment.AttachmentExtension);
            attachment.IsLoading = false;
            attachment.IsUploading = false;
        }

        /// <summary>
        /// Lower-cases the name before testing the suffixes, so Scan.JPG counts as a photo and
        /// notes.pdf does not.
        /// </summary>
        private bool IsPhoto(string fileName)
        {
            if (new string[] { ".jpg", ".png", ".bmp", ".gif", ".jpeg", ".tiff" }.Any(p =>
       fileName.ToLowerInvariant().EndsWith(p))) return true;
            return false;
        }


        /// <summary>
        /// Adds a tile at once and uploads in the background; as async void, its callers go on
        /// before the upload ends. The stream is read into bytes once, so the preview factory and
        /// the upload each get their own MemoryStream over the same array. Without a name, a name
        /// in the pattern Attachment-yyyy-MM-dd-HH-mm-ss.jpg is used.
        /// </summary>
        private async void UploadImageFromStream(Stream stream, string fileName = "")
        {
            var tempId = Guid.NewGuid();
            var asBytes = Utilities.StreamToByteArray(stream);

            string fileNameTimestamp = DateTime.Now.ToLocalTime().ToString("yyyy-MM-dd-HH-mm-ss");
            if (string.IsNullOrEmpty(fileName))
                fileName = $"Attachment-{fileNameTimestamp}.jpg";

            // Takes the text after the last dot: report.final.pdf gives pdf, and a name with no
            // dot gives the whole name.
            var extension = fileName.Split('.').Last();

            var fileIcon = AttachmentVisualHelper.GetmAttachmentVisualModel(fileName);

            var isPhoto = this.IsPhoto(fileName);

            var item = new AttachmentItem
            {
                MessageId = tempId,
                Image = ImageSource.FromStream(() => new MemoryStream(asBytes)),
                DeleteImageCommand = new Command<AttachmentItem>(HandleDeleteImageCommand),
                DeleteIconSource = this.DeleteIcon,
                IsLoading = true,
                IsUploading = true,
                IsImage = isPhoto,
                IsAttachment = !isPhoto,
                AttachmentFileName = fileName,
                AttachmentIconColor = fileIcon.Color,
                AttachmentIconSource = fileIcon.Icon
            };

            Attachments.Add(item);
            // Requires AttachmentsList to have been set by the view.
            AttachmentsList.ScrollTo(item, null, ScrollToPosition.MakeVisible, true);
            // Expects an Attachments segment to exist. The count includes tiles that are still
            // uploading.
            Segments.Segments.FirstOrDefault(x => x.Identifier == (int)SegmentNames.Attachments).UnreadCount = this.Attachments.Count();

            try
            {
                if (_applicationInfo.ServerVersion >= 267.1)
                {
                    // A new document has no id yet, so null is sent and linking waits for
                    // AfterSave.
                    Guid? documentId = null;

                    if (this.Parameter.CurrentDocument != null)
                    {
                        documentId = this.Parameter.CurrentDocument.Id;
                    }
                    
                    item.FastUploadTask = _attachmentRepository.UploadMultipleAttachments(new List<string>(){fileName}, new List<Stream>(){new MemoryStream(asBytes)}, documentId, null);
                    List<Guid> guids = await item.FastUploadTask;
                    if (guids != null)
                    {
                        // Each returned id is kept for later linking. With a single file sent, the
                        // tile's AttachmentId ends up as the last returned id.
                        foreach (var guid in guids)
                        {
                            _uploadedAttachments.Add(guid.ToString());
                            item.AttachmentId = guid;
                        }

                        item.AttachmentExtension = extension;
                        item.IsUploading = false;
                        item.IsLoading = false;
                    }
                }
                else
                {
                    item.UploadTask = _attachmentRepository.UploadAttachment(
                        new TorveDor.Document.Models.Attachment
                        {
                            MessageID = item.MessageId,
                            FileName = fileName,
                            Extension = extension,
                            Data = asBytes
                        }, item.MessageId);
                    // Older servers: a non-null result means the upload arrived. For a new
                    // document, UploadTask stays set so SaveDocumentAttachments links it after
                    // saving; an existing document links it right away.
                    if (await item.UploadTask != null)
                    {
                        item.AttachmentExtension = extension;
                        if (this.Parameter.CurrentDocument == null)
                        {
                            item.IsUploading = false;
                            item.IsLoading = false;
                        }
                        else
                        {
                            await SaveDocumentAttachment(Parameter.CurrentDocument.Id, item);
                        }
                    }
                    else
                    {
                        // Clearing UploadTask keeps SaveDocumentAttachments from linking an upload
                        // that returned nothing.
                        item.UploadTask = null;
                        item.IsUploading = false;
                        item.IsLoading = false;
                    }
                }
            }
            catch (TaskCanceledException)
            {
                //User has canceled upload, this is ok
            }
            catch (Exception error)
            {
                await Utilities.HandleException(error);
            }
        }


        /// <summary>
        /// Picks any number of files of any media type. If at least one of them is an image, one
        /// size choice applies to all images. Images are passed to ResizeAndCompress; failures
        /// there are ignored and the file is still uploaded. Each file is uploaded under its own
        /// name with invalid file-name characters removed.
        /// </summary>
        private async void AddFromFiles()
        {
            AnalyticsCore.SendEvent(this.AnalyticsScreenName, $"AddFilesTapped");
            _isTakingPicture = true;
            var result = await _mediaHandler.PickFilesAsync(_allowedMediaTypes, CancellationToken.None);

            if (result != null)
            {
                // Checks only FileName here; the per-file check below falls back to the file name
                // from the path when FileName is null.
                var isImages = result.Any(f => FileHelper.IsImage(f.FileName));
                ResizeOptions size = null;
                if (isImages)
                {
                    size = await this.AskSize();
                }
                // The sheet closes only after files were picked and the size question is answered.
                _uploadOptions?.Close();
                var i = 0;
                foreach (var file in result)
                {
                    i++;
                    try
                    {
                        if (FileHelper.IsImage(file.FileName ?? Path.GetFileName(file.Path)))
                            await _mediaHandler.ResizeAndCompress(file, size);
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        var stream = await file.GetStreamAsync();
                        this.UploadImageFromStream(stream, GetSafeFilename(file.FileName));
                    }
                    catch (Exception error)
                    {
                        await Utilities.HandleException(error);
                    }
                }
                _isTakingPicture = false;
            }
            else
            {
                _isTakingPicture = false;
            }
            MessagingCenter.Instance.Send(this, "NotesRefresh");                  
        }

        /// <summary>
        /// Splitting on the invalid characters and joining with nothing removes them: a/b.txt
        /// becomes ab.txt.
        /// </summary>
        private string GetSafeFilename(string filename)
        {
            return string.Join("", filename.Split(Path.GetInvalidFileNameChars()));
        }

        /// <summary>
        /// Photos are picked as a list and get a generated name. A video is picked on its own,
        /// wrapped in a list, kept at Original size and uploaded under its own name. A Custom size
        /// skips the upload loop.
        /// </summary>
        private async void AddFromLibrary(bool isVideo = false)
        {
            AnalyticsCore.SendEvent(this.AnalyticsScreenName, $"AddFromLibraryTapped");
            // Because of the OR, support for picking photos is enough even when a video is
            // requested.
            if (_mediaHandler.IsPickPhotoSupported || (isVideo && _mediaHandler.IsPickVideoSupported))
            {
                _isTakingPicture = true;
                System.Collections.Generic.List<MediaFile> result;
                if(isVideo){
                    result = new System.Collections.Generic.List<MediaFile>();
                    // Whatever the picker returns is added, including null; the filter below drops
                    // null entries before upload.
                    MediaFile video = await _mediaHandler.PickVideoAsync(_mediaOptions, CancellationToken.None);
                    result.Add(video);
                }
                else {
                    result = await _mediaHandler.PickPhotosAsync(_mediaOptions, CancellationToken.None);
                }
                
                
                if (result != null)
                {
                    ResizeOptions size;
                    if(isVideo){
                        size = new ResizeOptions(){ PhotoSize = PhotoSize.Original};
                    }
                    else{
                        size = await AskSize();
                    }
                    _uploadOptions?.Close();
                    if (size.PhotoSize != PhotoSize.Custom)
                    {
                        var files = result.Where(x => x != null);
                        foreach (var file in files)
                        {
                            try
                            {
                                if (FileHelper.IsImage(file.FileName ?? Path.GetFileName(file.Path)))
                                    await _mediaHandler.ResizeAndCompress(file, size);
                            }
                            catch (Exception)
                            {
                            }

                            try
                            {
                                var stream = await file.GetStreamAsync();
                                this.UploadImageFromStream(stream, isVideo ? file.FileName : string.Empty);
                            }
                            catch (Exception error)
                            {
                                await Utilities.HandleException(error);
                            }
                        }
                        _isTakingPicture = false;
                    }
                }
                else
                {
                    _isTakingPicture = false;
                    _uploadOptions?.Close();
                }
            }
            else
            {
                _uploadOptions?.Close();
                await Utilities.ShowMessage("You are unable to use this feature. Please provide permissions in the Device->Settings->Apps");
            }
            MessagingCenter.Instance.Send(this, "NotesRefresh");
           
        }

        /// <summary>
        /// Takes one photo with the rear camera: no cropping, not saved to the album, metadata
        /// kept. After the size choice, the photo is resized and uploaded under a generated name.
        /// The success event is sent as soon as the upload has started, because
        /// UploadImageFromStream is not awaited.
        /// </summary>
        private async void AddFromCamera()
        {
            AnalyticsCore.SendEvent(this.AnalyticsScreenName, $"AddPhotoTapped");

            if (_mediaHandler.IsTakePhotoSupported && _mediaHandler.IsCameraAvailable)
            {
                _isTakingPicture = true;
                var mediaStore = new Calvetro.Plugin.MediaHandler.Abstractions.StoreCameraMediaOptions();
                mediaStore.AllowCropping = false;
                mediaStore.DefaultCamera = CameraDevice.Rear;
                mediaStore.SaveToAlbum = false;
                mediaStore.SaveMetaData = true;
                var result = await _mediaHandler.TakePhotoAsync(mediaStore, default(CancellationToken));

                if (result != null)
                {
                    var size = await AskSize();
                    _uploadOptions?.Close();

                    try
                    {
                        await _mediaHandler.ResizeAndCompress(result, size);

                        var stream = await result.GetStreamAsync();
                        this.UploadImageFromStream(stream);

                        AnalyticsCore.SendEvent(this.AnalyticsScreenName, $"UploadedImageWithSuccess");
                    }
                    catch (Exception error)
                    {
                        await Utilities.HandleException(error);
                    }
                    _isTakingPicture = false;
                }
                else
                {
                    _isTakingPicture = false;
                }
            }
            else
            {
                await Utilities.ShowMessage("You are unable to use this feature. Please provide permissions in the Device->Settings->Apps");
            }
            MessagingCenter.Instance.Send(this, "NotesRefresh");
            
        }

        /// <summary>
        /// Offers four sizes in a native action sheet with metadata kept. Dismissing the sheet
        /// returns null, which is treated like choosing Original. The choice is matched against the
        /// same translated captions that were shown, so matching works in any language.
        /// </summary>
        private async Task<ResizeOptions> AskSize()
        {
            var size = new ResizeOptions();
            size.SaveMetaData = true;

            var originalText = Translator.Translate("4323", "Original");
            var largeText = Translator.Translate("14719", "Large");
            var mediumText = Translator.Translate("252", "Medium");
            var smallText = Translator.Translate("14720", "Small");

            string action = await _page.DisplayActionSheet(Translator.Translate("29555", "Photo") + " : " + Translator.Translate("5810", "Size"), null, null, originalText, largeText, mediumText, smallText);

            if (action == null || action.Equals(originalText))
                size.PhotoSize = PhotoSize.Original;
            else if (action.Equals(largeText))
                size.PhotoSize = PhotoSize.Large;
            else if (action.Equals(mediumText))
                size.PhotoSize = PhotoSize.Medium;
            else if (action.Equals(smallText))
                size.PhotoSize = PhotoSize.Small;

            return size;
        }
        #endregion Data Handling

        /// <summary>
        /// Stores the download task on the item before awaiting it, so a tap during loading reuses
        /// the same download. Any failure leaves the tile without an image, and IsLoading is
        /// cleared either way.
        /// </summary>
        private async void LoadPreview(AttachmentItem item)
        {
            item.IsLoading = true;
            try
            {
                item.LoadPreviewTask = _documentRepository.GetAttachmentAsync(_document.Id, item.AttachmentId, item.AttachmentFileName);
                var attachmentBytes = await item.LoadPreviewTask;

                // The factory makes a new MemoryStream on each call, so the image source can be
                // read more than once.
                item.Image = ImageSource.FromStream(() => new MemoryStream(attachmentBytes));
            }
            catch (Exception)
            {
            }
            item.IsLoading = false;
        }

        /// <summary>
        /// Rebuilds the tile list from the server. Documents without attachment support return
        /// early. A new document starts empty; otherwise the list is fetched by CurrentDocument.Id,
        /// or by Parameter.DocumentID. On error the message is shown and the old list stays.
        /// Previews start, unawaited, for every tile, since IsAttachment is set to the opposite of
        /// IsImage.
        /// </summary>
        private async Task GetAttachments()
        {
            if (this._document == null || !this._document.UseAttachments)
                return;
            List<AttachmentListItem> attachments;
            try
            {
                // A DocumentType marks a new document, which has no server attachments yet.
                if (this.Parameter.DocumentType != null)
                {
                    attachments = new List<AttachmentListItem>();
                }
                else if (this.Parameter.CurrentDocument != null)
                {
                    attachments =
                        await _documentRepository?.GetAttachmentList(this.Parameter.CurrentDocument.Id);
                }
                else
                {
                    attachments = await _documentRepository?.GetAttachmentList(this.Parameter.DocumentID);
                }
            }
            catch (Exception error)
            {
                await Utilities.HandleException(error);
                return;
            }

            Attachments = new ObservableCollection<AttachmentItem>();

            attachments.ForEach(a =>
            {
                var attachementVisual = AttachmentVisualHelper.GetAttachmentVisualModelByExtension(a.AttachmentFileExtension);
                Attachments.Add(new AttachmentItem()
                {
                    AttachmentId = a.Id,
                    AttachmentFileName = a.AttachmentFileName,
                    DeleteImageCommand = new Command<AttachmentItem>(HandleDeleteImageCommand),
                    DeleteIconSource = this.DeleteIcon,
                    IsLoading = false,
                    AttachmentIconColor = attachementVisual.Color,
                    AttachmentIconSource = attachementVisual.Icon,
                    IsImage = attachementVisual.IsImage,
                    IsAttachment = !attachementVisual.IsImage,
                    AttachmentType = a.AttachmentType,
                    AttachmentURL = a.AttachmentURL
                });
            });

            if (_document != null)
            {
                foreach (var attachment in Attachments.Where(i => i.IsImage || i.IsAttachment))
                {
                    LoadPreview(attachment);
                }
            }

            // Updates the Attachments segment counter; expects that segment to exist whenever
            // UseAttachments is true.
            Segments.Segments.FirstOrDefault(x => x.Identifier == (int)SegmentNames.Attachments).UnreadCount = this.Attachments.Count();

            this.IsLoading = false;
            return;
        }

        /// <summary>
        /// Gets data for current document
        /// </summary>
        private async Task GetData()
        {
            this.IsLoading = true;
            TorveDor.Document.Models.Document document = null;

            // Cleared before loading, so tiles from the earlier state are not shown during the
            // reload.
            this.Attachments = new ObservableRangeCollection<AttachmentItem>();

            try
            {
                if (Parameter.DocumentType != null)
                {
                    // Creating new document
                    //
                    // ... no Document ID, since we need to create one first.
                    _documentId = null;

                    // Opens a new server-side document of the given type; _documentId stays null
                    // until the first save.
                    document = await _documentRepository.OpenNewDocument((int)Parameter.DocumentType);
                }
                else if (Parameter.CurrentDocument != null)
                {
                    // For existing documents, we need to check out
                    document = Parameter.CurrentDocument;
                    _documentId = document.Id;

                    // Checks the document out when the server offers Checkout, and continues with
                    // the document the server returns.
                    if (document.Actions.Any(a => a.Name.Equals("Checkout")))
                    {
                        document = await _documentRepository.DoAction(document.Id, (int)document.Type, "Checkout", null);
                    }
                }

                if (document == null)
                {
                    return;
                }
                
                var title = document.Properties.FirstOrDefault(p => p.Name.Equals("Subject"));

                if (title != null)
                {
                    // Subject is forced to mandatory here, so an empty title counts in
                    // EmptyMandatoryFieldsCount.
                    title.IsMandatory = true;
                    TitleCell = new TextCellModel(title, null)
                    {
                        IsMandatory = true
                    };
                }

                this.SetDocumentFields(document);
            }
            catch (Exception error)
            {
                await Utilities.HandleException(error);
                return;
            }

            // Order matters: FillFields sets _document, which RedrawStatus and the action panel
            // read next.
            FillFields(document);

            this.RedrawStatus();
            if (_applicationInfo.ServerVersion >= DocumentConstants.DocumentFlowMinimalVersion)
            {
                this.ActionPanel.SetMode(CardMode.Edit);

                this.ActionPanel.Redraw(_document, false);

                IsActionBarVisible = true;
            }

            this.IsLoading = false;

            if (global::Xamarin.Forms.Device.RuntimePlatform == "UWP")
            {
                await Task.Delay(50);
            }
        }

        /// <summary>
        /// Builds the Info cells, only from DocumentFlowMinimalVersion on. Fixed cells come first:
        /// HID, creator and modifier with their dates, type, then security level. Each other
        /// property gets a cell from the first matching rule: read-only, browseable, selection
        /// values, boolean, date, integer or big int, string; properties of any other data type get
        /// no cell. Rights and owner cells are added last by CheckRightFields.
        /// </summary>
        private void SetDocumentFields(TorveDor.Document.Models.Document document)
        {
            if (this._applicationInfo.ServerVersion >= DocumentConstants.DocumentFlowMinimalVersion)
            {
                DocumentFields = new ObservableCollection<BaseEntityCellModel>();

                // HID
                _hidField = document.Properties.FirstOrDefault(p => p.Name.Equals("HID"));
                if (_hidField != null)
                {
                    DocumentFields.Add(new ValueCellModel(_hidField, false));
                }

                // Creator
                DocumentFields.Add(new ValueCellModel(null, false)
                {
                    IsEnabled = false,
                    Caption = Translator.Translate("257", "Creator"),
                    Value = document.CreatorName + " " + DateHelper.DateTimeFromDate(document.CreatedDate)
                });

                // Modifier
                DocumentFields.Add(new ValueCellModel(null, false)
                {
                    IsEnabled = false,
                    Caption = Translator.Translate("373", "Modifier"),
                    Value = document.ModifierName + " " + DateHelper.DateTimeFromDate(document.ModifiedDate)
                });

                _typeField = document.Properties.FirstOrDefault(p => p.Name.Equals("Type"));

                // Type can be browsed only when an existing document is being edited; a new
                // document shows its type name read-only.
                if (Parameter.CurrentDocument != null && _typeField != null)
                {
                    DocumentFields.Add(new EntityBrowserCellModel(_typeField, document.Type.Value, _documentId, _documentRepository, _navigationService));
                }
                else
                {
                    DocumentFields.Add(new ValueCellModel(null, false)
                    {
                        Caption = Translator.Translate("3801", "Type"),
                        IsEnabled = false,
                        Value = document.TypeName
                    });
                }

                _securityLevelField = document.Properties.FirstOrDefault(p => p.Name.Equals("SecurityLevel")) as DocumentProperty<int?>;
                _titleField = document.Properties.FirstOrDefault(p => p.Name.Equals("Subject")) as DocumentProperty<string>;
                _originalSubject = _titleField.Value;
                _bodyField = document.Properties.FirstOrDefault(p => p.Name.Equals("Body")) as DocumentProperty<string>;
                _originalBody = _bodyField.Value;

                if (_securityLevelField != null)
                {
                    DocumentFields.Add(new SecurityLevelCellModel(_securityLevelField));
                }

                // First handle all special cases
                foreach (var p in document.Properties)
                {
                    // Compared by reference, so the properties already shown in the fixed cells,
                    // the title cell and the editor body are skipped.
                    if (p == _hidField || p == _securityLevelField || p == _typeField || p == _bodyField || p == _titleField)
                        continue;

                    if (p.Name.Equals("ViewRightsType"))
                    {
                        _viewRightsType = p as DocumentProperty<int?>;
                        continue;
                    }

                    if (p.Name.Equals("ViewRightsTypeValue"))
                    {
                        _viewRightsTypeValue = p as DocumentProperty<string>;
                        continue;
                    }

                    if (p.Name.Equals("ViewRightTypeRoleLevel"))
                    {
                        _viewRightsTypeRoleLevel = p as DocumentProperty<int?>;
                        continue;
                    }

                    if (p.Name.Equals("ViewRightTypeRoleRefPoint"))
                    {
                        _viewRightsTypeRoleRefPoint = p as DocumentProperty<string>;
                        continue;
                    }

                    if (p.Name.Equals("TypeEditRightsType"))
                    {
                        _editRightsType = p as DocumentProperty<int?>;
                        continue;
                    }

                    if (p.Name.Equals("TypeEditRightsTypeValue"))
                    {
                        _editRightsTypeValue = p as DocumentProperty<string>;
                        continue;
                    }

                    if (p.Name.Equals("TypeEditRightTypeRoleLevel"))
                    {
                        _editRightsTypeRoleLevel = p as DocumentProperty<int?>;
                        continue;
                    }

                    if (p.Name.Equals("TypeEditRightTypeRoleRefPoint"))
                    {
                        _editRightsTypeRoleRefPoint = p as DocumentProperty<string>;
                        continue;
                    }

                    if (p.Name.Equals("Owner"))
                    {
                        _ownerField = p as DocumentProperty<int?>;
                        continue;
                    }

                    if (p.IsReadOnly)
                    {
                        this.DocumentFields.Add(new ValueCellModel(p, false));
                    }
                    else if (p.IsBrowseable)
                    {
                        this.DocumentFields.Add(new EntityBrowserCellModel(p, (int)document.Type, _documentId, this._documentRepository, this._navigationService));
                    }
                    else if (p.SelectionValues != null && p.SelectionValues.Count > 0)
                    {
                        this.DocumentFields.Add(new ComboCellModel(p as EntityProperty));
                    }
                    else if (p.DataType == DataType.Boolean)
                    {
                        this.DocumentFields.Add(new CheckViewCellModel(p as DocumentProperty<bool>, false));
                    }
                    else if (p.DataType == DataType.Date)
                    {
                        this.DocumentFields.Add(new DateTimeCellModel(p));
                    }
                    else if (p.DataType == DataType.Integer || p.DataType == DataType.BigInt)
                    {
                        this.DocumentFields.Add(new NumericCellModel(p));
                    }
                    else if (p.DataType == DataType.String)
                    {
                        this.DocumentFields.Add(new TextCellModel(p, null));
                    }
                }

                #region View/Edit/Owner rights logic


                // Edit rights come before view rights. The edit combo is added and
                // CheckRightFields inserts its dependent cells right after it; view rights cells
                // are then added at the end.
                if (_editRightsType != null)
                {
                    _editRightsCell = new ComboCellModel(_editRightsType);
                    _editRightsCell.OnValueChanged += EditRightsValueChanged;
                    _editRightsCell.Caption = Translator.Translate("25319", "Edit") + ": " + Translator.Translate("3194", "Rights");
                    this.DocumentFields.Add(_editRightsCell);
                    this.CheckRightFields(document, false, false);
                }

                if (_viewRightsType != null)
                {
                    _viewRightsCell = new ComboCellModel(_viewRightsType);
                    _viewRightsCell.OnValueChanged += ViewRightsValueChanged;
                    _viewRightsCell.Caption = Translator.Translate("35860", "View rights") ?? "";
                    this.DocumentFields.Add(_viewRightsCell);
                    this.CheckRightFields(document, true, false);
                }

                #endregion
            }
        }

        /// <summary>
        /// Does nothing on phones. Opening widens the column and shows the bar before animating.
        /// Closing animates first and only then collapses the column to zero width, so the
        /// animation runs while the column still has width.
        /// </summary>
        private async void OpenCloseSideBar(bool open)
        {
            if (Device.Idiom.Equals(TargetIdiom.Phone))
                return;

            if (open)
            {
                this.SideBarButton.Icon = SvgIconLoader.GetStream(typeof(DocumentIcons),DocumentIcons.CloseSideBar);
                this.SideBarColumn = new GridLength(1, GridUnitType.Star);
                this.IsSideBarVisible = true;

                // The animation exists only in the tablet view; any other view just switches the
                // column.
                if (this._page.CurrentView is DocumentEditTabletView)
                {
                    await (this._page.CurrentView as DocumentEditTabletView).AnimateSideBar(open);
                }
            }
            else
            {
                this.SideBarButton.Icon = SvgIconLoader.GetStream(typeof(DocumentIcons), DocumentIcons.OpenSideBar);
                if (this._page.CurrentView is DocumentEditTabletView)
                {
                    await (this._page.CurrentView as DocumentEditTabletView).AnimateSideBar(open);
                }
                this.SideBarColumn = new GridLength(0, GridUnitType.Absolute);
                this.IsSideBarVisible = false;
            }
        }

        /// <summary>
        /// Fired by the dependent role and role-level cells. CheckRightFields runs again without
        /// clearing, so only missing cells are added.
        /// </summary>
        private void RightsEditValueCellChanged(object sender, EventArgs e)
        {
            this.CheckRightFields(_document, false, false);
        }

        private void RightsValueCellChanged(object sender, EventArgs e)
        {
            this.CheckRightFields(_document, true, false);
        }

        /// <summary>
        /// Fired by the rights type combos. The forceClear run clears the old input value and
        /// removes its cells before building the ones for the new type.
        /// </summary>
        private void EditRightsValueChanged(object sender, EventArgs e)
        {
            this.CheckRightFields(_document, false, true);
        }

        private void ViewRightsValueChanged(object sender, EventArgs e)
        {
            this.CheckRightFields(_document, true, true);
        }

        /// <summary>
        /// Removes every cell bound to a property named Owner.
        /// </summary>
        private void RemoveOwnerCell()
        {
            DocumentFields.RemoveAll(p => p.Property != null && p.Property.Name.Equals("Owner"));
        }

        /// <summary>
        /// Keeps the cells under a rights type combo in step with its value. viewProps chooses the
        /// view or edit set of four properties, and existing cells are found by property reference.
        /// Edit cells go right after the type combo; view cells are added at the end. Value 3 asks
        /// for a role, then a role level and, for levels above 0, a reference point. Values 4 and 6
        /// ask for a cost center or cost center group.
        /// </summary>
        private void CheckRightFields(TorveDor.Document.Models.Document document, bool viewProps, bool forceClear = false)
        {
            DocumentProperty<int?> typeValue = viewProps ? _viewRightsType : _editRightsType;
            DocumentProperty<string> inputField = viewProps ? _viewRightsTypeValue : _editRightsTypeValue;
            DocumentProperty<int?> roleLevelField = viewProps ? _viewRightsTypeRoleLevel : _editRightsTypeRoleLevel;
            DocumentProperty<string> roleRefPointField = viewProps ? _viewRightsTypeRoleRefPoint : _editRightsTypeRoleRefPoint;

            var inputCell = this.DocumentFields.FirstOrDefault(c => c.Property == inputField);
            var roleLevelCell = this.DocumentFields.FirstOrDefault(c => c.Property == roleLevelField);
            var roleRefPointCell = this.DocumentFields.FirstOrDefault(c => c.Property == roleRefPointField);

            // The index of the type combo, or -1 if there is none. Insertion at insertPos + 1
            // needs an index above 0, otherwise the cell goes at the end. Example: a combo at
            // index 7 puts the new cell at 8.
            var insertPos = this.DocumentFields.IndexOf(this.DocumentFields.FirstOrDefault(c => c.Property == typeValue));

            if (inputCell != null && forceClear)
            {
                inputField.Clear();
                if (roleLevelCell != null)
                    this.DocumentFields.Remove(roleLevelCell);
                this.DocumentFields.Remove(inputCell);
                inputCell = null;
            }

            // The owner cell is kept only while the edit rights type is 0.
            if (!viewProps && typeValue.Value != 0 && this._ownerField != null)
                this.RemoveOwnerCell();

            switch (typeValue.Value)
            {
                case 0:
                    if (inputCell != null)
                    {
                        if (roleLevelCell != null)
                            this.DocumentFields.Remove(roleLevelCell);
                        this.DocumentFields.Remove(inputCell);
                    }

                    // An edit rights type of 0 is the only case that shows an owner picker. It is
                    // placed right after the edit rights combo when that combo has an index above
                    // 0.
                    if (!viewProps && this._ownerField != null)
                    {
                        var ownerCell = this.DocumentFields.FirstOrDefault(c => c.Property == this._ownerField);
                        if (ownerCell == null)
                        {
                            ownerCell = new EntityBrowserCellModel(this._ownerField, (int)document.Type, document.Id.ToString(), this._documentRepository, this._navigationService);
                            if (insertPos > 0)
                                this.DocumentFields.Insert(insertPos + 1, ownerCell);
                            else
                                DocumentFields.Add(ownerCell);
                        }
                    }

                    break;
                case 1: // no rights           
                case 2: // universal rights
                case 5: // own rights
                    if (inputCell != null)
                    {
                        if (roleLevelCell != null)
                            this.DocumentFields.Remove(roleLevelCell);
                        this.DocumentFields.Remove(inputCell);
                    }
                    break;
                case 3: // role  
                    if (inputCell == null)
                    {
                        // Role input cells re-run this check when their value changes; the cost
                        // center cells below do not subscribe.
                        inputCell = new EntityBrowserCellModel(inputField, (int)document.Type, document.Id.ToString(), this._documentRepository, this._navigationService);
                        if (viewProps)
                            inputCell.OnValueChanged += RightsValueCellChanged;
                        else
                            inputCell.OnValueChanged += RightsEditValueCellChanged;
                        inputCell.Property.ResultColumns = new List<string>() { "ID", "Description" };
                        if (!viewProps)
                        {
                            if (insertPos > 0)
                                DocumentFields.Insert(insertPos + 1, inputCell);
                            else
                                DocumentFields.Add(inputCell);
                        }
                        else
                        {
                            DocumentFields.Add(inputCell);
                        }
                    }

                    // Example: a role input at index 9 puts the role level at 10 and, once a level
                    // above 0 is chosen, the reference point at 11.
                    var insertIndex = this.DocumentFields.IndexOf(inputCell);
                    // The role level appears only after a role has been picked, that is, once the
                    // browser shows a display value.
                    if (!string.IsNullOrEmpty(inputCell.Property.BrowserDisplayValue))
                    {
                        if (roleLevelCell == null)
                        {
                            // Changes to the role level also re-run the check, so choosing a level
                            // above 0 adds the reference point.
                            roleLevelCell = new ComboCellModel(roleLevelField);
                            if (viewProps)
                                roleLevelCell.OnValueChanged += RightsValueCellChanged;
                            else
                                roleLevelCell.OnValueChanged += RightsEditValueCellChanged;
                            this.DocumentFields.Insert(insertIndex + 1, roleLevelCell);
                            roleLevelCell.Caption = Translator.Translate("33038", "Role level");
                        }

                        // The reference point needs a role level above 0. It goes two places after
                        // the role input, directly below the role level.
                        if (roleLevelField.Value != null && roleLevelField.Value > 0 && roleRefPointCell == null)
                        {
                            roleRefPointCell = new ComboCellModel(roleRefPointField);
                            this.DocumentFields.Insert(insertIndex + 2, roleRefPointCell);
                            roleRefPointCell.Caption = Translator.Translate("35857", "Reference point");
                        }
                    }

                    // The caption is applied again on each call, including to cells that already
                    // existed.
                    inputCell.Caption = Translator.Translate("27454", "Role");
                    break;
                case 4: // cost center
                    if (inputCell == null)
                    {
                        inputCell = new EntityBrowserCellModel(inputField, (int)document.Type, document.Id.ToString(), this._documentRepository, this._navigationService);

                        inputCell.Property.ResultColumns = new List<string>() { "kstplcode", "oms25_0" };
                        if (!viewProps)
                        {
                            if (insertPos > 0)
                                DocumentFields.Insert(insertPos + 1, inputCell);
                            else
                                DocumentFields.Add(inputCell);
                        }
                        else
                        {
                            DocumentFields.Add(inputCell);
                        }
                    }

                    inputCell.Caption = Translator.Translate("8494", "Cost center");

                    break;
                case 6: // cost center group
                    if (inputCell == null)
                    {
                        inputCell = new EntityBrowserCellModel(inputField, (int)document.Type, document.Id.ToString(), this._documentRepository, this._navigationService);
                        inputCell.Property.ResultColumns = new List<string>() { "ClassID", "Description" };
                        if (!viewProps)
                        {
                            if (insertPos > 0)
                                DocumentFields.Insert(insertPos + 1, inputCell);
                            else
                                DocumentFields.Add(inputCell);
                        }
                        else
                        {
                            DocumentFields.Add(inputCell);
                        }
                    }

                    inputCell.Caption = Translator.Translate("32869", "Cost center group");

                    break;
            }
        }

        /// <summary>
        /// Makes the given document the working copy, loads its Body HTML into the editor source,
        /// and applies any prefill values.
        /// </summary>
        private void FillFields(TorveDor.Document.Models.Document document)
        {
            this._document = document;

            DocumentBody = RichTextSource.FromString(document.Body);
            PreFillFieldsFromParameter();
        }

        /// <summary>
        /// Only Guid? and int? entity properties are prefilled, matched by calvetro name. The
        /// display value is set even when Value is not of the property's type, and the value itself
        /// is then left unchanged.
        /// </summary>
        private void PreFillFieldsFromParameter()
        {
            if (this.Parameter != null)
            {
                if (this.Parameter.PrefillData != null)
                {
                    foreach (var prefill in this.Parameter.PrefillData)
                    {
                        // The first property with exactly that name is used; prefill entries with
                        // no matching property are ignored.
                        IDocumentProperty property =
                            _document.Properties.FirstOrDefault(x =>
                                x.Name.Equals(prefill.PropertyName));
                        if (property != null)
                        {
                            var guidField = property as EntityProperty<Guid?>;
                            if (guidField != null)
                            {
                                guidField.SetInitialBrowserValue(prefill.Value?.ToString(), prefill.DisplayValue);
                                if (prefill.Value != null && prefill.Value is Guid)
                                {
                                    guidField.Value = (Guid)prefill.Value;
                                }

                                continue;
                            }

                            var intField = property as EntityProperty<int?>;
                            if (intField != null)
                            {
                                intField.SetInitialBrowserValue(prefill.Value?.ToString(), prefill.DisplayValue);
                                if (prefill.Value != null && prefill.Value is int)
                                {
                                    intField.Value = (int)prefill.Value;
                                }

                                continue;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts properties marked mandatory whose entity value is empty. The save and action
        /// paths show the result as the Info tab counter.
        /// </summary>
        private int EmptyMandatoryFieldsCount()
        {
            return _document.Properties.Count(p => p.IsMandatory && (p as EntityProperty).IsEmpty());
        }

        /// <summary>
        /// Posts an action with the given properties. On success, it stores the returned document
        /// in Parameter.CurrentDocument and _document and redraws the status. A failure is shown to
        /// the user and leaves _document as it was, which ActionBarAction detects by reference.
        /// </summary>
        protected async Task DoAction(string actionId,
            IEnumerable<IDocumentProperty> properties, bool goBackAfterwards)
        {
            this.IsLoading = true;

            try
            {
                var parameter = this.Parameter;
                // Written through the Parameter instance, so later reads of
                // Parameter.CurrentDocument in AfterSave and Segments_SelectionChanged see the new
                // document.
                parameter.CurrentDocument = await _documentRepository.DoAction(_document.Id, (int)_document.Type, actionId, properties);
                this._document = this.Parameter.CurrentDocument;

                this.RedrawStatus();
            }
            catch (Exception error)
            {
                await Utilities.HandleException(error);
            }

            this.IsLoading = false;
        }
    }
}
