/*
 * Collects photos and files for a single card and uploads them to the document repository as one
 * batch. Add checks camera and storage permissions and then opens an action sheet. The camera,
 * library and file handlers each ask for a target size, resize and compress images, and pass the
 * stream to UploadFile. UploadFile wraps the bytes in an Attachment that carries _documentId and
 * the IDs from Parameter. Save stamps a subject and body on every attachment and uploads them,
 * reporting progress through OnProgress and UpdateProgress. On success it closes the popup and
 * broadcasts "PhotoAdded". Parameter must be set before any file is added.
 */
using CyveTix.App.Controls;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.DataSources;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Synergy.Interfaces;
using Calvetro.FieldService.Controls.CellModels;
using Calvetro.FieldService.DataModels;
using Calvetro.FieldService.Models;
using Calvetro.FieldService.Repositories;
using Calvetro.Plugin.MediaHandler;
using Calvetro.Plugin.MediaHandler.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Calvetro.FieldService.ViewModels
{
    public partial class AddPhotoViewModel : BaseFieldServicePopupViewModel, IAddPhotoViewModel, IPhotoCellActions, IUploadImagesProgress, IUploadProgress
    {
        /// <summary>
        /// Every attachment produced by this instance is tagged with this ID, so one popup's photos
        /// form one document.
        /// </summary>
        private IWorkRepository _workRepository;
        private ISettings _settings;
        private IApplicationInfo _applicationInfo;
        private readonly IMedia _mediaHandler;
        private readonly IFSDocumentRepository _documentRepository;
        private Guid _documentId;
        /// <summary>
        /// One source is created in InitMedia and its token is shared by the camera, library and
        /// file pickers.
        /// </summary>
        private CancellationTokenSource _cancellationToken;
        /// <summary>
        /// Sheet with camera and library buttons. A button tap does not close it; each handler
        /// closes it only after its picker returns a result, so cancelling a picker leaves the
        /// sheet open.
        /// </summary>
        private ActionSheet _uploadOptions;
        /// <summary>
        /// Restricts the file picker; InitMedia fills it with the single Any type.
        /// </summary>
        private MediaType[] _allowedMediaTypes;

        /// <summary>
        /// Assigned from the view and may be null; UploadFile uses it only to scroll to the newest
        /// photo.
        /// </summary>
        private ListView _photoList;
        public ListView PhotoList { get => _photoList; set => SetProperty(ref _photoList, value); }

        private bool _isSaveButtonVisible;
        public bool IsSaveButtonVisible { get => _isSaveButtonVisible; set => SetProperty(ref _isSaveButtonVisible, value); }

        /// <summary>
        /// Each read of these icon properties fetches a new stream from the loader.
        /// </summary>
        public Stream IconLibrary => SvgIconLoader.GetStream(CoreIcons.Folder);
        public Stream IconCamera => SvgIconLoader.GetStream(CoreIcons.Camera);
        public Stream AddIcon => SvgIconLoader.GetStream(CoreIcons.Plus);

        private ObservableCollection<PhotoCellModel> _photos;
        public ObservableCollection<PhotoCellModel> Photos { get => _photos; set => SetProperty(ref _photos, value); }

        /// <summary>
        /// Source of AccountID, ServiceActivityID and ConfigurationID for each attachment;
        /// UploadFile dereferences it, so it must be assigned before a file is added.
        /// </summary>
        private MainCard _parameter;
        public MainCard Parameter { get => _parameter; set => SetProperty(ref _parameter, value); }

        public string CommentsLabel => Translator.Translate("213", "Subject");
        public string UploadLabel => Translator.Translate("41621", "Uploading");
        public string CloseLabel => Translator.Translate("1021", "Cancel");
        public string AddLabel => Translator.Translate("8343", "Add") + " : " + Translator.Translate("29555", "Photo");
        public string SaveLabel => Translator.Translate("24522", "Save");

        private bool _isEditable;
        public bool IsEditable { get => _isEditable; set => SetProperty(ref _isEditable, value); }
        private bool _isAddButtonVisible;
        public bool IsAddButtonVisible { get => _isAddButtonVisible; set => SetProperty(ref _isAddButtonVisible, value); }
        private string _comments;
        public string Comments { get => _comments; set => SetProperty(ref _comments, value); }

        private bool _uploadVisible;
        public bool UploadVisible { get => _uploadVisible; set => SetProperty(ref _uploadVisible, value); }
        private string _uploadCaption;
        public string UploadCaption { get => _uploadCaption; set => SetProperty(ref _uploadCaption, value); }
        private double _uploadProgressValue;
        public double UploadProgressValue { get => _uploadProgressValue; set => SetProperty(ref _uploadProgressValue, value); }

        /// <summary>
        /// Flipped opposite to UploadVisible only during HandleSave; the pick handlers change
        /// UploadVisible alone.
        /// </summary>
        private bool _uploadIsNotVisible;
        public bool UploadIsNotVisible { get => _uploadIsNotVisible; set => SetProperty(ref _uploadIsNotVisible, value); }

        public ICommand CameraCommand { get; }

        /// <summary>
        /// The media handler comes from the plugin's static instance, not from a constructor
        /// argument. InitMedia runs last and builds the picker options and the action sheet used by
        /// the commands.
        /// </summary>
        public AddPhotoViewModel(
            IWorkRepository workRepository,
            IFSDocumentRepository documentRepository,
            ISettings settings,
            IApplicationInfo applicationInfo
    ) : base(settings)
        {
            AnalyticsScreenName = "AddPhotoView";
            _applicationInfo = applicationInfo;

            _documentRepository = documentRepository;
            _mediaHandler = Calvetro.Plugin.MediaHandler.CrossMedia.Current;
            _settings = settings;
            _workRepository = workRepository;

            AddCommand = new Command(HandleAddPhoto);
            CameraCommand = new Command(HandleCameraCommand);
            LibraryCommand = new Command(HandleLibraryCommand);
            FileCommand = new Command(HandleFileCommand);

            Photos = new ObservableCollection<PhotoCellModel>();
            SaveCommand = new Command(HandleSave);
            UploadIsNotVisible = true;

            _documentId = Guid.NewGuid();

            InitMedia();
        }

        /// <summary>
        /// Waits for the media handler to initialise before setting the title, the connection
        /// status and the button flags.
        /// </summary>
        protected override async void OnInitialized()
        {
            base.OnInitialized();
            await _mediaHandler.Initialize();
            SetTitle(AddLabel);
            HandleReachability();
            GetData();
            IsEditable = true;

            if (!IsEditable)
            {
                IsSaveButtonVisible = false;
            }

            // Add stays available while the list is empty, or at any count when the server reports
            // version 258.2 or higher. For example, on 258.1 one added photo hides Add until it is
            // deleted.
            IsAddButtonVisible = Photos.Count < 1 || _applicationInfo.ServerInfo.ServerVersion >= 258.2;
        }

        private void InitMedia()
        {
            _allowedMediaTypes = new MediaType[]
            {
                CrossMedia.Current.MediaType.Any
            };

            // The options object is built from a null base and cast back to PickMediaOptions so
            // that the base CompressionQuality of 70 can be set.
            var mediaOptions = new CustomPickMediaOptions((PickMediaOptions)null);
            ((PickMediaOptions)mediaOptions).CompressionQuality = 70;
            mediaOptions.AddButtonText = Translator.Translate("8343", "Add");
            mediaOptions.CancelButtonText = Translator.Translate("1021", "Cancel");
            mediaOptions.AlbumSegmentText = Translator.Translate("6566399", "Albums");
            mediaOptions.PhotosSegmentText = Translator.Translate("656640", "Photos");
            mediaOptions.SelectedItemsText = Translator.Translate("656638", "Selected photos");
            mediaOptions.SelectItemsText = Translator.Translate("54673", "Select photos");
            _mediaOptions = mediaOptions;

            _mediaOptions.RotateImage = true;
            _mediaOptions.SaveMetaData = true;

            _uploadOptions = new ActionSheet();
            _uploadOptions.Caption = Translator.Translate("8343", "Add");
            _uploadOptions.CloseOnButtonTap = false;
            _uploadOptions.Buttons.Add(new ActionSheetItem("camera", Translator.Translate("40549", "Camera"), SvgIconLoader.GetStream(CoreIcons.Camera), null));
            _uploadOptions.Buttons.Add(new ActionSheetItem("library", Translator.Translate("40548", "Photo library"), SvgIconLoader.GetStream(CoreIcons.Folder), null));
            // Button taps are routed by identifier through Overlay_ActionCompleted.
            _uploadOptions.ButtonTapped += Overlay_ActionCompleted;

            _cancellationToken = new CancellationTokenSource();
        }

        /// <summary>
        /// Availability is checked with IsPickPhotoSupported. When it is false, a message pointing
        /// to the app permissions is shown instead of opening the camera.
        /// </summary>
        private async void HandleCameraCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "AddPhotoTapped");
            if (_mediaHandler.IsPickPhotoSupported)
            {
                var mediaOptions = new StoreCameraMediaOptions()
                {
                    AllowCropping = false,
                    DefaultCamera = CameraDevice.Rear,
                    SaveToAlbum = false,
                    SaveMetaData = true
                };

                // A null result, such as a cancelled capture, skips everything below and leaves
                // the sheet open.
                var file = await _mediaHandler.TakePhotoAsync(mediaOptions, _cancellationToken.Token);

                if (file != null)
                {
                    _uploadOptions?.Close();

                    // The size prompt appears after the sheet has closed. A dismissed prompt
                    // yields full size.
                    var size = await AskSize();

                    UploadVisible = true;

                    try
                    {
                        UploadCaption = Translator.Translate("41621", "Uploading");
                        // Resizing runs before the stream is read, so UploadFile receives the
                        // stream obtained after resizing.
                        await _mediaHandler.ResizeAndCompress(file, size);

                        UploadFile(await file.GetStreamAsync());
                        IsAddButtonVisible = Photos.Count < 1 || _applicationInfo.ServerInfo.ServerVersion >= 258.2;
                    }
                    catch (Exception ex)
                    {
                        await Utilities.HandleException(ex);
                    }

                    // Runs after the catch as well, so the progress display is hidden even when
                    // the upload step throws.
                    UploadVisible = false;
                }
            }
            else
            {
                await Utilities.ShowMessage("You are unable to use this feature. Please provide permissions in the Device->Settings->Apps");
            }

        }

        /// <summary>
        /// Identifiers match the button IDs set in InitMedia; this sheet has no "files" button. The
        /// handlers are async void and are not awaited.
        /// </summary>
        private void Overlay_ActionCompleted(string identifier, object arg2, object arg3)
        {
            if ("camera".Equals(identifier, StringComparison.OrdinalIgnoreCase))
            {
                HandleCameraCommand();
            }
            else if ("library".Equals(identifier, StringComparison.OrdinalIgnoreCase))
            {
                HandleLibraryCommand();
            }
            if ("files".Equals(identifier, StringComparison.OrdinalIgnoreCase))
            {
                HandleFileCommand();
            }
        }

        private ICommand _saveCommand;
        public ICommand SaveCommand { get => _saveCommand; set => SetProperty(ref _saveCommand, value); }

        /// <summary>
        /// Does nothing when there are no photos; otherwise it uploads the whole list in one call.
        /// </summary>
        public async void HandleSave()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "SaveTapped");
            if (0 == Photos.Count)
            {
                return;
            }

            var comments = Comments;

            // Subject falls back to a translated default when Comments is empty, but Body below
            // still receives the raw Comments value, which may be null or empty.
            if (string.IsNullOrEmpty(Comments))
            {
                comments = Translator.Translate("41019", "Upload from mobile");
            }

            UploadVisible = true;
            UploadIsNotVisible = false;

            List<Attachment> attachments = new List<Attachment>();
            foreach (var photo in Photos)
            {
                photo.Attachment.Body = Comments;
                photo.Attachment.Subject = comments;
                attachments.Add(photo.Attachment);
            }

            // OnProgress divides by this count, so it must be set before the upload starts. The
            // early return above ensures it is at least 1.
            _filesUploadingCount = attachments.Count();
            // The view model is passed for both progress arguments, so the repository reports back
            // through UpdateProgress and OnProgress.
            DataModels.RepositoryResult<Status> result = await _documentRepository.UploadImages(attachments, this, this, Parameter);
            UploadVisible = false;
            UploadIsNotVisible = true;
            // Any other result type leaves the popup open with the photos still listed.
            if (result.Type == RepositoryResultType.Ok)
            {
                // The popup is closed before the "PhotoAdded" message goes out to subscribers.
                await Close(true);
                MessagingCenter.Instance.Send<IAddPhotoViewModel>(this, "PhotoAdded");
            }
            else if (result.Type == RepositoryResultType.WithError)
            {
                await Utilities.HandleException(result.Exception);
            }
        }

        public ICommand FileCommand { get; }

        /// <summary>
        /// Unlike the camera and library handlers, this does not check IsPickPhotoSupported.
        /// </summary>
        private async void HandleFileCommand()
        {
            var media = await _mediaHandler.PickFilesAsync(_allowedMediaTypes, _cancellationToken.Token);

            if (media != null)
            {
                _uploadOptions?.Close();

                ResizeOptions size = null;

                // The size prompt is shown only when at least one picked file is an image.
                // Otherwise size stays null, and it is used only for image files.
                bool isImageSelected = media.Any(f => CyveTix.App.Helpers.FileHelper.IsImage(f.FileName));

                if (isImageSelected)
                {
                    size = await AskSize();
                }

                int mediaCount = 0;
                UploadVisible = true;
                foreach (var file in media)
                {
                    mediaCount++;

                    UploadCaption = $"{Translator.Translate("41621", "Uploading")} {mediaCount}/{media.Count()} ";

                    try
                    {
                        // Falls back to the name taken from the file path when FileName is null.
                        if (CyveTix.App.Helpers.FileHelper.IsImage(file.FileName ?? Path.GetFileName(file.Path)))
                        {
                            // A failure here is swallowed, and the file is still uploaded from its
                            // stream.
                            await _mediaHandler.ResizeAndCompress(file, size);
                        }
                    }
                    catch (Exception)
                    {

                    }

                    try
                    {
                        UploadFile(await file.GetStreamAsync());
                        IsAddButtonVisible = Photos.Count < 1 || _applicationInfo.ServerInfo.ServerVersion >= 258.2;
                    }
                    catch (Exception ex)
                    {
                        await Utilities.HandleException(ex);
                    }
                }
                UploadVisible = false;
            }
        }

        public ICommand LibraryCommand { get; }

        /// <summary>
        /// Uses the shared _mediaOptions. After one size choice, each picked photo is resized and
        /// uploaded in turn with a running "n/total" caption.
        /// </summary>
        public async void HandleLibraryCommand()
        {
            if (_mediaHandler.IsPickPhotoSupported)
            {
                var media = await _mediaHandler.PickPhotosAsync(_mediaOptions, _cancellationToken.Token);

                if (media != null)
                {
                    _uploadOptions?.Close();
                    ResizeOptions size = await AskSize();

                    int mediaCount = 0;

                    // When the size is Custom, nothing is uploaded and the progress display stays
                    // hidden.
                    if (size.PhotoSize != PhotoSize.Custom)
                    {
                        UploadVisible = true;
                        foreach (var file in media)
                        {
                            mediaCount++;
                            try
                            {
                                UploadCaption = $"{Translator.Translate("41621", "Uploading")} {mediaCount}/{media.Count()} ";
                                await _mediaHandler.ResizeAndCompress(file, size);

                                UploadFile(await file.GetStreamAsync());
                                IsAddButtonVisible = Photos.Count < 1 || _applicationInfo.ServerInfo.ServerVersion >= 258.2;
                            }
                            catch (Exception ex)
                            {
                                await Utilities.HandleException(ex);
                            }
                        }
                        UploadVisible = false;
                    }
                }
            }
            else
            {
                await Utilities.ShowMessage("You are unable to use this feature. Please provide permissions in the Device->Settings->Apps");
            }
        }

        ICommand _addCommand;
        public ICommand AddCommand { get => _addCommand; set => SetProperty(ref _addCommand, value); }

        /// <summary>
        /// Returns true only when both the camera and external storage checks pass; otherwise it
        /// shows a message and returns false.
        /// </summary>
        private async Task<bool> AskPermissions()
        {
            var cameraStatus = await PermissionHelper.CheckPermision(PermissionType.Camera);
            var storageStatus = await PermissionHelper.CheckPermision(PermissionType.ExternalStorage);

            if (cameraStatus && storageStatus)
            {
                return true;
            }

            await Utilities.ShowMessage(Translator.NonTranslate("To be able to upload images to Synergy Enterprise from the camera or the library, we will need camera permissions. Please provide permissions in Device->Settings->App"));
            return false;
        }

        /// <summary>
        /// The sheet opens only when AskPermissions succeeds.
        /// </summary>
        private async void HandleAddPhoto()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "AddTapped");
            if (await AskPermissions())
            {
                _uploadOptions.Show();
            }
        }

        /// <summary>
        /// Reads the whole stream into memory and names the file from the local time down to the
        /// second. Two photos added within the same second share a file name but get distinct IDs.
        /// Always returns true.
        /// </summary>
        private bool UploadFile(Stream file)
        {
            DateTime now = DateTime.Now.ToLocalTime();
            var date = now.ToString("yyyy-MM-dd-HH-mm-ss");

            var photo = new PhotoCellModel(
                new Attachment()
                {
                    FileName = $"Serviceslip-{date}.jpg",
                    Extension = "jpg",
                    DocumentID = _documentId,
                    Data = Utilities.StreamToByteArray(file),
                    AccountID = Parameter.AccountID,
                    ServiceActivityID = Parameter.ServiceActivityID,
                    ConfigurationID = Parameter.ConfigurationID,
                    ID = Guid.NewGuid(),
                    Subject = Comments,
                    Body = Comments
                },
                this
            );

            // Appending makes the new cell visible; the list is then scrolled to it without
            // animation.
            Photos.Add(photo);
            PhotoList?.ScrollTo(photo, ScrollToPosition.End, false);

            IsSaveButtonVisible = Photos.Count > 0;
            return true;
        }

        /// <summary>
        /// Loads nothing; it only clears the loading flag and syncs the Save button with the
        /// current photo count.
        /// </summary>
        private void GetData()
        {
            IsLoading = false;
            IsSaveButtonVisible = Photos.Count > 0;
        }

        /// <summary>
        /// Maps the chosen label back to a PhotoSize by comparing it with the translated texts. A
        /// dismissed sheet returns null and maps to Full, the same as Original.
        /// </summary>
        private async Task<ResizeOptions> AskSize()
        {
            var size = new ResizeOptions();
            size.SaveMetaData = true;

            var originalText = Translator.Translate("4323", "Original");
            var largeText = Translator.Translate("14719", "Large");
            var mediumText = Translator.Translate("252", "Medium");
            var smallText = Translator.Translate("14720", "Small");

            // This screen is a popup, which has no host page: the sheet opens on the main page then.
            string action = await ((Page)_page ?? Application.Current.MainPage).DisplayActionSheet($"{Translator.Translate("29555", "Photo")} : {Translator.Translate("5810", "Size")}", null, null, new string[] { originalText, largeText, mediumText, smallText });

            if (action == null)
            {
                size.PhotoSize = PhotoSize.Full;
            }
            else if (action.Equals(originalText))
            {
                size.PhotoSize = PhotoSize.Full;
            }
            else if (action.Equals(largeText))
            {
                size.PhotoSize = PhotoSize.Large;
            }
            else if (action.Equals(mediumText))
            {
                size.PhotoSize = PhotoSize.Medium;
            }
            else if (action.Equals(smallText))
            {
                size.PhotoSize = PhotoSize.Small;
            }

            return size;
        }

        /// <summary>
        /// Called from a cell. After removing it, Add visibility is recomputed with the same rule
        /// used after each add.
        /// </summary>
        public void DeleteAttachment(PhotoCellModel cell)
        {
            Photos.Remove(cell);
            IsAddButtonVisible = Photos.Count < 1 || _applicationInfo.ServerInfo.ServerVersion >= 258.2;
        }

        public void CellTapped(PhotoCellModel cell)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "PhotoTapped");
            // Opens the in-memory bytes directly and does not wait for the upload.
            CyveTix.App.Helpers.FileHelper.LaunchFile(cell.Attachment.Data, cell.AttachmentFileName);
        }

        /// <summary>
        /// Replaces the caption with the text supplied by the repository and sets the bar value as
        /// given.
        /// </summary>
        public void UpdateProgress(double percentage, string text)
        {
            UploadCaption = text;
            UploadProgressValue = percentage;
        }

        private PickMediaOptions _mediaOptions;

        private int _filesUploadingCount;

        /// <summary>
        /// Maps overall percent progress to the current file number. With 3 files and progress 50,
        /// the increment is 33.33, ceil(1.5) gives 2, so the caption reads "2/3" and the bar is set
        /// to 0.4.
        /// </summary>
        public void OnProgress(double progress)
        {
            double progressIncrement = 100.0 / _filesUploadingCount;
            int currentPhotoUploading = (int)Math.Ceiling(progress / progressIncrement);
            UploadCaption = $"{Translator.Translate("41621", "Uploading")} {currentPhotoUploading}/{_filesUploadingCount} ";
            UploadProgressValue = (progress / 100) * 0.8; // 20% padding for post to finish 
        }
    }
}
