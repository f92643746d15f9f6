/*
 * Runs a popup where the user attaches photos or files, plus an optional comment, to a chat
 * message and posts them. An action sheet offers camera, photo library or files. Each path checks
 * permissions, may ask for a size, and resizes images before handing each stream to
 * UploadImageFromStream. That method starts a background upload and adds a container to
 * SelectedImages. The repository calls ImageUploaded when an upload finishes, which swaps the
 * container's temporary identifier for the returned one and re-evaluates Save. _isTakingPicture
 * and _cancellationToken are shared by all pickers, so the sheet is not reopened mid-pick and
 * closing the popup can cancel a pending pick.
 */
using CyveTix.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.Models.Chat;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using CyveTix.Synergy.Helpers;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.Repositories;
using CyveTix.Synergy.Views.Chat;
using Calvetro.Plugin.MediaHandler;
using Calvetro.Plugin.MediaHandler.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using MediaType = Calvetro.Plugin.MediaHandler.MediaType;

namespace CyveTix.Synergy.ViewModels.Chat
{
    /// <summary>
    /// Popup view model whose SelectedImages collection holds the uploaded attachment tiles
    /// followed by a trailing add tile, with SelectedEntity and PreviewImage tracking the tile
    /// currently shown large.
    /// </summary>
    public class ChatAddPhotoViewModel : BasePopupViewModel, IChatAddPhotoViewModel
    {
        /// <summary>
        /// The plus tile. It is moved back to the end of SelectedImages after every added
        /// attachment, and its AddImage event reopens the source sheet.
        /// </summary>
        private AttachedObjectContainer _addButton;
        private readonly IMedia _mediaHandler;
        private readonly IApplicationInfo _applicationInfo;
        private readonly IChatRepository _chatRepository;
        private readonly INavigationService _navigationService;
        private MultiPickerOptions _multiOptions;
        private PickMediaOptions _mediaOptions;
        private MediaType[] _allowedMediaTypes;
        private ActionSheet _uploadOptions;
        /// <summary>
        /// Created in Prepare and passed to every camera, library and file pick. OnBeforeClose
        /// cancels it only while a pick is running.
        /// </summary>
        private CancellationTokenSource _cancellationToken;
        private AttachedObjectContainer _selectedEntity;
        private View _view;
        private ObservableCollection<AttachedObjectContainer> _selectedImages;
        private bool _addPictureIsVisible;
        private bool _libraryIsVisible;
        /// <summary>
        /// Set while a camera, library or file pick is in progress. HandleAddImage checks it so the
        /// sheet is not shown again, and OnBeforeClose checks it to decide whether to cancel the
        /// token.
        /// </summary>
        private bool _isTakingPicture;
        private ImageSource _previewImage;
        private AddEntityNavigationParameter _parameter;
        private bool _isButtonEnabled;
        private string _chatText;
        private bool _chatWatermarkVisible;
        private bool _chatTextFocused;

        public ChatAddPhotoViewModel(IMediaHandler mediaHandler, IApplicationInfo applicationInfo, IChatRepository chatRepository, INavigationService navigationService)
        {
            AnalyticsScreenName = "AddAttachmentToChat";

            _uploadOptions = new ActionSheet();
            _uploadOptions.Caption = Translator.Translate("8343", "Add");
            // The sheet stays open when a button is tapped. Each handler closes it itself once the
            // user has picked something, or on some failure branches.
            _uploadOptions.CloseOnButtonTap = false;
            _uploadOptions.Buttons.Add(new ActionSheetItem("camera", Translator.Translate("40549", "Camera"), SvgIconLoader.GetStream(CoreIcons.Camera)));
            _uploadOptions.Buttons.Add(new ActionSheetItem("library", Translator.Translate("40548", "Photo library"), SvgIconLoader.GetStream(CoreIcons.Folder)));
            _uploadOptions.Buttons.Add(new ActionSheetItem("files", Translator.Translate("5888", "Files"), SvgIconLoader.GetStream(CoreIcons.PaperClip)));
            // Overlay_ActionCompleted maps the tapped button identifier ("camera", "library",
            // "files") to the matching handler.
            _uploadOptions.ButtonTapped += Overlay_ActionCompleted;

            // Set the media
            _mediaHandler = CrossMedia.Current;
            _applicationInfo = applicationInfo;
            _chatRepository = chatRepository;
            _navigationService = navigationService;

            // Starts with the placeholder picture until the first upload replaces it.
            PreviewImage = ImageLoader.DefaultPhotoImage();

            SetTitle($"{Translator.Translate("8343", "Add")} : {Translator.Translate("445", "Attachments")}");

            SaveCommand = new Command(HandleSaveCommand);

            // Save stays disabled until the uploads complete in ImageUploaded.
            IsButtonEnabled = false;

            // Prepare builds SelectedImages and the cancellation token before any picker can run.
            Prepare();
        }

        public AttachedObjectContainer SelectedEntity
        {
            get => _selectedEntity;
            private set
            {
                if (Equals(_selectedEntity, value))
                    return;

                _selectedEntity = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Assigned from the page so UploadImageFromStream can scroll the attachment list to its
        /// end once the page is a ChatAddPhotoView.
        /// </summary>
        public View View
        {
            get => _view;
            set
            {
                if (Equals(_view, value))
                    return;


                _view = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Tiles bound to the list. Containers with IsPhotoOrAttachment true are the ones posted on
        /// save; the add tile has it false.
        /// </summary>
        public ObservableCollection<AttachedObjectContainer> SelectedImages
        {
            get => _selectedImages;
            set
            {
                if (Equals(SelectedImages, value))
                    return;

                _selectedImages = value;
                OnPropertyChanged();
            }
        }

        public bool AddPictureIsVisible
        {
            get => _addPictureIsVisible;
            private set
            {
                if (_addPictureIsVisible == value)
                    return;
                _addPictureIsVisible = value;
                OnPropertyChanged();
            }
        }

        public bool LibraryIsVisible
        {
            get => _libraryIsVisible;
            private set
            {
                if (_libraryIsVisible == value)
                    return;
                _libraryIsVisible = value;
                OnPropertyChanged();
            }
        }

        public ImageSource PreviewImage
        {
            get => _previewImage;
            set
            {
                if (Equals(_previewImage, value))
                    return;

                _previewImage = value;
                OnPropertyChanged();
            }
        }

        public AddEntityNavigationParameter Parameter
        {
            get => _parameter;
            set
            {
                if (Equals(_parameter, value))
                    return;

                _parameter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Translated on every read rather than cached.
        /// </summary>
        public string SaveText
        {
            get
            {
                return Translator.Translate("24522", "Save");
            }
        }

        public bool IsButtonEnabled
        {
            get => _isButtonEnabled;
            set
            {
                if (_isButtonEnabled == value)
                    return;

                _isButtonEnabled = value;
                OnPropertyChanged();
            }
        }

        public string ChatText
        {
            get => _chatText;
            set
            {
                if (_chatText == value)
                    return;

                _chatText = value;
                OnPropertyChanged();
            }
        }

        public bool ChatWatermarkVisible
        {
            get => _chatWatermarkVisible;
            set
            {
                if (_chatWatermarkVisible == value)
                    return;

                _chatWatermarkVisible = value;
                OnPropertyChanged();
            }
        }

        public string ChatWatermark => Translator.TranslateToDo("Add a comment (optional)");

        public bool ChatTextFocused
        {
            get => _chatTextFocused;
            set
            {
                if (_chatTextFocused == value)
                    return;

                _chatTextFocused = value;
                OnPropertyChanged();

                // The watermark shows only when the field is unfocused and the text is null, empty
                // or whitespace. For example, leaving the field with "  " typed shows the
                // watermark again, while leaving it with "hi" keeps it hidden.
                ChatWatermarkVisible = !_chatTextFocused && string.IsNullOrWhiteSpace(ChatText);
            }
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            ChatWatermarkVisible = true;

            // Opens the source sheet immediately, so the user lands on the picker without tapping
            // the add tile first.
            HandleAddImage();
        }

        public ICommand ItemTappedCommand { get; }

        public ICommand SaveCommand { get; }

        public ICommand UsePhotoCommand { get; }

        public async void HandleAddImage()
        {
            // Permissions are requested before the re-entry check, so a tap during a running pick
            // can still trigger the permission prompts.
            if (await AskPermissions())
            {
                // A pick is already running. Showing the sheet again would start a second pick on
                // the same token.
                if (_isTakingPicture)
                    return;

                _uploadOptions?.Show();

                Analytics.SendEvent(AnalyticsScreenName, "AddAttachmentTapped");
            }
        }

        protected override void OnBeforeClose()
        {
            // Cancels any repository work first. The token is cancelled only while a pick is in
            // progress, so an idle close leaves it untouched.
            _chatRepository.Cancel();
            if (_isTakingPicture)
            {
                _cancellationToken.Cancel();
            }


            base.OnBeforeClose();
        }

        private async Task<bool> AskPermissions()
        {
            // Both camera and storage-read status are checked, and only the ones not yet granted
            // are requested. The method returns true only when both end up granted; otherwise it
            // shows a message and returns false.
            var cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
            var fileStatus = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
            if (cameraStatus != PermissionStatus.Granted)
                cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();
            if (fileStatus != PermissionStatus.Granted)
                fileStatus = await Permissions.RequestAsync<Permissions.StorageRead>();

            if (cameraStatus == PermissionStatus.Granted && fileStatus == PermissionStatus.Granted)
            {
                return true;
            }

            await Utilities.ShowMessage(Translator.NonTranslate("To be able to upload images to Synergy Enterprise from the camera or the library, we will need camera permissions. Please provide permissions in Device->Settings->App"));

            return false;
        }

        private string GetSafeFilename(string filename)
        {
            // Removes every character the platform forbids in file names by splitting on them and
            // joining the pieces. For example, "a/b.png" becomes "ab.png".
            return string.Join("", filename.Split(System.IO.Path.GetInvalidFileNameChars()));
        }

        private void AddButton_AddImage(object sender, EventArgs e)
        {
            HandleAddImage();
        }

        private async void AddFromFiles()
        {
            Analytics.SendEvent(AnalyticsScreenName, "AddFilesTapped");
            _isTakingPicture = true;

            // Get the file
            var pickResult = await _mediaHandler.PickFilesAsync(_allowedMediaTypes, _cancellationToken.Token);
            if (pickResult != null)
            {
                // The size question is asked only when at least one picked file looks like an
                // image. When size stays null, it is passed as null to ResizeAndCompress for image
                // files.
                var containsImages = pickResult.Any(f => FileHelper.IsImage(f.FileName));
                ResizeOptions size = null;
                if (containsImages)
                {
                    size = await AskSize();
                }

                _uploadOptions?.Close();

                // Upload the file so you get the identifier getting back to add it to the image datasource
                foreach (var item in pickResult)
                {
                    try
                    {
                        // Falls back to the last segment of item.Path when the picker supplies no
                        // FileName. The same fallback names the upload below.
                        if (FileHelper.IsImage(item.FileName ?? System.IO.Path.GetFileName(item.Path)))
                        {
                            // A failed resize is swallowed so the file is still uploaded in its
                            // original form.
                            await _mediaHandler.ResizeAndCompress(item, size);
                        }
                    }
                    catch (Exception ex)
                    {
                        //ignore error
                    }

                    try
                    {
                        // Files keep their real, sanitised name. That name drives the
                        // photo-versus-attachment decision in UploadImageFromStream, although the
                        // type passed is always Photo.
                        UploadImageFromStream(item.GetStream(), GetSafeFilename(item.FileName ?? System.IO.Path.GetFileName(item.Path)), ChatAttachmentType.Photo);
                    }
                    catch (Exception exx)
                    {
                        await Utilities.HandleException(exx);
                    }
                }
            }
            else
            {
                _isTakingPicture = false;
            }

            _isTakingPicture = false;
        }

        private async void HandleAddFromLibraryCommand()
        {
            Analytics.SendEvent(AnalyticsScreenName, "PickFromLibraryTapped");

            // When picking is not supported, the sheet is closed and a message shown instead.
            if (_mediaHandler.IsPickPhotoSupported)
            {
                _isTakingPicture = true;

                // Get the file
                var pickResult = await _mediaHandler.PickPhotosAsync(_mediaOptions, _multiOptions, _cancellationToken.Token);
                if (pickResult != null)
                {
                    var size = await AskSize();

                    _uploadOptions?.Close();

                    // Nothing picked is uploaded when the chosen size is None. AskSize only
                    // assigns Full, Large, Medium or Small, so None can come only from the value
                    // ResizeOptions starts with.
                    if (size.PhotoSize != PhotoSize.None)
                    {
                        foreach (var item in pickResult)
                        {
                            try
                            {
                                if (FileHelper.IsImage(item.FileName ?? System.IO.Path.GetFileName(item.Path)))
                                {
                                    await _mediaHandler.ResizeAndCompress(item, size);
                                }
                            }
                            catch (Exception ex)
                            {
                                //ignore error
                            }

                            try
                            {
                                // Library photos go through the single-argument overload, so each
                                // is uploaded under the fixed name "photo.jpg" and shown as a
                                // photo.
                                UploadImageFromStream(item.GetStream());
                            }
                            catch (Exception exx)
                            {
                                await Utilities.HandleException(exx);
                            }
                        }
                    }
                }
                else
                {
                    _uploadOptions?.Close();
                }
            }
            else
            {
                _uploadOptions?.Close();
                await Utilities.ShowMessage("You are unable to use this feature. Please provide permissions in the Device->Settings->Apps");
            }

            _isTakingPicture = false;
        }

        private async void HandleAddPhotoCommand()
        {
            Analytics.SendEvent(AnalyticsScreenName, "AddPhotoTapped");

            // Both a supported capture API and an available camera are required; otherwise only a
            // message is shown.
            if (_mediaHandler.IsTakePhotoSupported && _mediaHandler.IsCameraAvailable)
            {
                _isTakingPicture = true;
                var options = new StoreCameraMediaOptions()
                {
                    AllowCropping = false,
                    DefaultCamera = CameraDevice.Rear,
                    SaveToAlbum = false,
                    SaveMetaData = true,
                    ModalPresentationStyle = MediaPickerModalPresentationStyle.CurrentContext,
                };


                // Take the photo on the user's device
                var photo = await _mediaHandler.TakePhotoAsync(options, _cancellationToken.Token);
                if (photo != null)
                {
                    // Check the size the user wants to use to upload the image
                    var size = await AskSize();

                    _uploadOptions?.Close();

                    try
                    {
                        // Resize and upload share one try block, so a resize failure here skips
                        // the upload. The library and file paths continue with the original image
                        // instead.
                        await _mediaHandler.ResizeAndCompress(photo, size);
                        UploadImageFromStream(photo.GetStream());

                        Analytics.SendEvent(AnalyticsScreenName, "UploadedImageWithSuccess");
                    }
                    catch (Exception ex)
                    {
                        await Utilities.HandleException(ex);
                    }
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

            _isTakingPicture = false;
        }

        private async void HandleSaveCommand()
        {
            // Saving needs either comment text or at least one uploaded tile. The add tile does
            // not count because its IsPhotoOrAttachment is false.
            if (string.IsNullOrEmpty(ChatText) && !SelectedImages.Any(i => i.IsPhotoOrAttachment))
            {
                await Utilities.ShowMessage(Translator.Translate("42659", "Add a comment"));
                return;
            }

            IsLoading = true;

            try
            {
                var attachmentslist = new List<ChatAttachment>();
                foreach (var attachment in SelectedImages)
                {
                    if (attachment.IsPhotoOrAttachment)
                    {
                        // Every posted attachment is typed Photo, including tiles built for
                        // non-image files.
                        ChatAttachmentType type = ChatAttachmentType.Photo;
                        var chatAttachment = new ChatAttachment(type)
                        {
                            Key = attachment.Identifier,
                            Title = attachment.Title
                        };

                        attachmentslist.Add(chatAttachment);
                    }
                }
                // Parameter must be set before saving; both its Id and ReturnToViewModel are read
                // here.
                await _chatRepository.PostChatMessage(Parameter.Id, ChatText, attachmentslist);

                IsLoading = false;

                Analytics.SendEvent(AnalyticsScreenName, "New Chat message Added");

                // Tells chat views listening for "refreshchat" to reload, before the popups close
                // and navigation returns.
                MessagingCenter.Instance.Send<BasePopupViewModel>(this, "refreshchat");
                await _navigationService.CloseAllPopups();
                // Navigates back to the view model named in the parameter.
                await _navigationService.GoBackTill(Parameter.ReturnToViewModel, false);
            }
            catch (CalvetroAuthenticationException eax)
            {
                await Utilities.HandleAuthenticationException(eax);
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
                IsLoading = false;
            }
        }

        private void HandleItemTapped(AttachedObjectContainer obj)
        {
            SelectedEntity = obj;
            PreviewImage = obj.Picture;
        }

        private void SelectedEntity_DeleteImage(object sender, AttachedObjectContainer e)
        {
            // Clearing IsSaving first means a tile deleted mid-upload no longer counts as
            // uploading.
            e.IsSaving = false;
            SelectedImages.Remove(e);
            // The Save state is recomputed only when attachments remain after the removal.
            if (SelectedImages.Any(i => i.IsPhotoOrAttachment))
                IsButtonEnabled = !SelectedImages.Any(i => i.IsSaving);

            if (SelectedEntity.Equals(e))
            {
                // A count of 1 after removal means only the add tile is left, so the preview goes
                // back to the placeholder. Otherwise the first tile is selected.
                if (SelectedImages.Count == 1)
                {
                    SelectedEntity = null;
                    PreviewImage = ImageLoader.DefaultPhotoImage();
                }
                else
                {
                    // The first tile is normally an attachment, since the add tile is kept last.
                    SelectedEntity = SelectedImages.FirstOrDefault();
                    PreviewImage = SelectedEntity?.Picture;
                }
            }

            Analytics.SendEvent(AnalyticsScreenName, "DeleteAttachmentTapped");
        }

        /// <summary>
        /// This is async void and is called from the constructor, so SelectedImages and the token
        /// are set up before the awaited Initialize so that they are ready when first used.
        /// </summary>
        private async void Prepare()
        {
            IsLoading = false;

            // A fresh GUID identifier keeps the add tile from matching any upload identifier in
            // ImageUploaded.
            _addButton = new AttachedObjectContainer()
            {
                Identifier = Guid.NewGuid().ToString(),
                IsPhotoOrAttachment = false,
                IsAddButton = true,
                AddImageSource = SvgIconLoader.GetStream(CoreIcons.Plus)
            };

            _addButton.AddImage += AddButton_AddImage;

            SelectedImages = new ObservableCollection<AttachedObjectContainer>();
            // The list starts with only the add tile, so a count of 1 later means "no
            // attachments".
            SelectedImages.Add(_addButton);
            _cancellationToken = new CancellationTokenSource();

            await _mediaHandler.Initialize();

            // Camera availability is known only after Initialize completes. Until then
            // AddPictureIsVisible keeps its default.
            AddPictureIsVisible = _mediaHandler.IsCameraAvailable && _mediaHandler.IsTakePhotoSupported;
            LibraryIsVisible = false;
        }

        private void Overlay_ActionCompleted(string identifier, object arg2, object arg3)
        {
            // Identifiers are compared case-insensitively. At most one of the three checks matches
            // a given tap.
            if (string.Equals("camera", identifier, StringComparison.OrdinalIgnoreCase))
                HandleAddPhotoCommand();

            if (string.Equals("library", identifier, StringComparison.OrdinalIgnoreCase))
                HandleAddFromLibraryCommand();

            if (string.Equals("files", identifier, StringComparison.OrdinalIgnoreCase))
                AddFromFiles();
        }

        private async Task<ResizeOptions> AskSize()
        {
            ResizeOptions size = new ResizeOptions();
            size.SaveMetaData = true;

            //Ask the user for what size they would like to user
            string originalText = Translator.Translate("4323", "Original");
            string largeText = Translator.Translate("14719", "Large");
            string mediumText = Translator.Translate("252", "Medium");
            string smallText = Translator.Translate("14720", "Small");

            string returnSize = await _page.DisplayActionSheet(Translator.Translate("29555", "Photo") + " : " + Translator.Translate("5810", "Size"), null, null, originalText, largeText, mediumText, smallText);

            // A dismissed sheet returns null and is treated as Original, so the photo is uploaded
            // at full size.
            if (returnSize == null)
            {
                size.PhotoSize = PhotoSize.Full;
            }
            else if (returnSize.Equals(originalText))
            {
                size.PhotoSize = PhotoSize.Full;
            }
            else if (returnSize.Equals(largeText))
            {
                size.PhotoSize = PhotoSize.Large;
            }
            else if (returnSize.Equals(mediumText))
            {
                size.PhotoSize = PhotoSize.Medium;
            }
            else if (returnSize.Equals(smallText))
            {
                size.PhotoSize = PhotoSize.Small;
            }

            // Any answer that matches none of the four labels leaves PhotoSize at its initial
            // value; SaveMetaData is always true.
            return size;
        }

        private async void UploadImageFromStream(System.IO.Stream s)
        {
            // A capture or pick without a stream is skipped silently.
            if (s == null)
                return;

            try
            {
                // The three-argument overload catches its own exceptions, so this success event is
                // sent even when that upload fails.
                UploadImageFromStream(s, "photo.jpg", ChatAttachmentType.Photo);

                Analytics.SendEvent(AnalyticsScreenName, "UploadedImageWithSuccess");
            }
            catch (Exception ex)
            {
                Analytics.SendEvent(AnalyticsScreenName, "UploadedImageWithFailure");
                await Utilities.HandleException(ex);
            }
        }

        List<string> GetAllPhotosExtensions()
        {
            return new List<string> { ".jpg", ".png", ".bmp", ".gif", ".jpeg", ".tiff", };
        }

        bool IsPhoto(string fileName)
        {
            var photoextensions = GetAllPhotosExtensions();


            // Lower-casing makes the extension match case-insensitive. For example, "IMG.JPEG"
            // becomes "img.jpeg" and matches ".jpeg", while "report.pdf" matches nothing and is
            // treated as an attachment.
            var lowerCaseFileName = fileName.ToLower();
            var isPhoto = false;
            foreach (var item in photoextensions)
            {
                if (lowerCaseFileName.EndsWith(item, StringComparison.Ordinal))
                {
                    isPhoto = true;
                    break;
                }
            }

            return isPhoto;
        }

        private async void UploadImageFromStream(System.IO.Stream stream, string fileName, ChatAttachmentType type)
        {
            try
            {
                // The bytes are copied once and reused for both the large preview and the tile
                // picture, so the stream itself is free for the upload.
                var asBytes = Utilities.StreamToByteArray(stream);
                this.PreviewImage = ImageSource.FromStream(() => new System.IO.MemoryStream(asBytes));

                var guid = System.Guid.NewGuid();
                // Rewinds after the byte copy so the upload reads the stream from its start.
                stream.Position = 0;
                // The new GUID is both the upload key and the tile Identifier. ImageUploaded later
                // finds the tile by it and replaces it with the returned message identifier.
                _chatRepository.UploadImage(stream, fileName, _applicationInfo.UserInfo.SocialIdentity.ToString(), guid, ImageUploaded);

                stream.Position = 0;

                Guid feedId = System.Guid.NewGuid();
                var calvetroVersion = _applicationInfo.ServerInfo.ServerVersion;

                var deleteImage = SvgIconLoader.GetStream(CoreIcons.Delete);
               
                // IsSaving starts true, marking the tile as uploading until ImageUploaded clears
                // it.
                SelectedEntity = new AttachedObjectContainer()
                {
                    Identifier = guid.ToString(),
                    FeedID = feedId,
                    Type = type,
                    IsSaving = true,
                    DeleteIconSource = deleteImage,
                    Title = fileName,
                    IsPhotoOrAttachment = true
                };

                // Photos get a thumbnail from the copied bytes. Other files get an icon and colour
                // chosen from the file name by AttachmentVisualHelper.
                if (IsPhoto(fileName))
                {
                    SelectedEntity.IsPhoto = true;
                    SelectedEntity.IsAttachment = false;
                    SelectedEntity.Picture = ImageSource.FromStream(() => new System.IO.MemoryStream(asBytes));
                }
                else
                {
                    SelectedEntity.IsPhoto = false;
                    SelectedEntity.IsAttachment = true;
                    var visualmodel = AttachmentVisualHelper.GetmAttachmentVisualModel(fileName);
                    SelectedEntity.AttachmentIconSource = visualmodel.Icon;
                    SelectedEntity.AttachmentIconColor = visualmodel.Color;
                }

                // Tapping the tile previews it, and its delete event removes it through
                // SelectedEntity_DeleteImage.
                SelectedEntity.ImageSelected += SelectedEntity_ImageSelected;
                SelectedEntity.DeleteImage += SelectedEntity_DeleteImage;

                // Adding, removing and re-adding the add tile keeps it last. For example, [A, +]
                // becomes [A, +, B], then [A, B], then [A, B, +].
                SelectedImages.Add(SelectedEntity);
                SelectedImages.Remove(_addButton);
                SelectedImages.Add(_addButton);
                // Save is disabled while this tile's upload runs.
                IsButtonEnabled = false;

                // Cheap hack to make sure the image is visible of the items have been updated
                // since we don't want a service income of viewmodels we need to use a regular poco (View) to get acces to it
                var view = View;

                // The short delay before scrolling gives the list time to lay out the tile just
                // added.
                if (view is ChatAddPhotoView vw)
                {
                    await Task.Delay(100);
                    vw.ScrollToEnd();
                }
            }
            catch (CalvetroAuthenticationException eax)
            {
                await Utilities.HandleAuthenticationException(eax);
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }
        }

        private void SelectedEntity_ImageSelected(object sender, AttachedObjectContainer e)
        {
            SelectedEntity = e;
            // Non-photo attachments never get a Picture from this class, so selecting one sets the
            // preview to whatever Picture holds.
            PreviewImage = e.Picture;
        }

        /// <summary>
        /// Called back by the repository with the GUID passed to UploadImage and the identifier it
        /// returned.
        /// </summary>
        private void ImageUploaded(Guid identifier, Guid messageId)
        {
            // Tiles are matched by string form. A tile deleted before its upload finished is no
            // longer in the list, so nothing is updated for it.
            var item = SelectedImages.FirstOrDefault(i => i.Identifier == identifier.ToString());
            if (item != null)
            {
                item.IsSaving = false;
                item.Identifier = messageId.ToString();
            }

            // Saving is enabled only once no items are still uploading.
            IsButtonEnabled = !SelectedImages.Any(i => i.IsSaving);
        }
    }
}
