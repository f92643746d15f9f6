/*
 * Runs the first page of the post composer. PostData, Parameter and Page must be set before its
 * methods run. Prepare, PrepareReshare and PreFillGroup set the page up, and the page raises
 * ShowReceiversTapped or AddEntityTapped to move on. Every picked or shared file is put into
 * PostData.SelectedEntities and, for display, into SelectedImages, then uploaded at once; on
 * success it gets the server identifier, and on failure it is removed from both lists. Visibility
 * flags switch the add area between the tab bar, the entity picker, the photo grid and the reshare
 * preview.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Calvetro.Plugin.MediaHandler;
using Calvetro.Plugin.MediaHandler.Abstractions;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.Synergy.Interfaces;
using PropertyChanged;
using TorveDor.Social.Constants;
using TorveDor.Social.Helpers;
using TorveDor.Social.Models;
using TorveDor.Social.Repositories;
using TorveDor.Social.Views;
using Xamarin.Forms;

namespace TorveDor.Social.ViewModels
{
    /// <summary>
    /// First page of the post composer: the text, and either photos and files or one linked
    /// entity. Photos are uploaded as soon as they are added; each keeps the server's attachment id
    /// as its Identifier, which the post refers to. Receivers and the entity are picked on the
    /// other pages of NewSocialPostMainViewModel, which listens to the events below.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class NewSocialPostViewModel : BaseUserControl<NewSocialPostView>, INewSocialPostViewModel
    {
        private readonly ISocialRepository _socialRepository;
        private readonly IApplicationInfo _applicationInfo;
        /// <summary>
        /// A trailing "+" tile kept last in SelectedImages. It opens the photo picker and is never
        /// added to PostData.
        /// </summary>
        private readonly AttachedObjectContainer _addImageItem;
        /// <summary>
        /// Stamped as FeedID on every file added. Prepare replaces it, so all files from one
        /// composing session share one value.
        /// </summary>
        private Guid _feedId = Guid.NewGuid();
        /// <summary>
        /// Captured by LoadedCommand once the view's editor exists; until then the focus calls do
        /// nothing.
        /// </summary>
        private Editor _editor;
        private AttachedObjectContainer _selectedEntity;

        public event EventHandler ShowReceiversTapped;
        public event EventHandler AddEntityTapped;
        public event EventHandler<string> SetTitle;

        public NewSocialPostViewModel(ISocialRepository socialRepository, IApplicationInfo applicationInfo)
        {
            _socialRepository = socialRepository;
            _applicationInfo = applicationInfo;

            AddEntityCommand = new Command(HandleAddEntityCommand);
            AddPictureCommand = new Command(HandleAddImage);
            SelectEntityCommand = new Command(() => AddEntityTapped?.Invoke(this, EventArgs.Empty));
            ShowReceiversCommand = new Command(() => ShowReceiversTapped?.Invoke(this, EventArgs.Empty));
            CancelAddCommand = new Command(HandleCancelAddCommand);
            LoadedCommand = new Command<Editor>(editor => _editor = editor);

            // The entity kinds the picker offers; IconFor maps the same four kinds to icons.
            EntityTypes = new List<KeyValuePair<SocialAttachmentType, string>>
            {
                new KeyValuePair<SocialAttachmentType, string>(SocialAttachmentType.account, Translator.Translate("8", "Account")),
                new KeyValuePair<SocialAttachmentType, string>(SocialAttachmentType.document, Translator.Translate("7226", "Document")),
                new KeyValuePair<SocialAttachmentType, string>(SocialAttachmentType.item, Translator.Translate("9889", "Items")),
                new KeyValuePair<SocialAttachmentType, string>(SocialAttachmentType.project, Translator.Translate("8657", "Project"))
            };
            // The picker opens on the first kind, account.
            SelectedEntityType = EntityTypes.First();

            EntityIcon = SvgIconLoader.GetStream(CoreIcons.Link);
            PictureIcon = SvgIconLoader.GetStream(CoreIcons.Camera);
            BrowserIcon = SvgIconLoader.GetStream(CoreIcons.ChevronRight);
            CancelIcon = SvgIconLoader.GetStream(CoreIcons.Cancel);
            SharePlaceHolder = Translator.Translate("42597", "Share an update");
            ShowRecieversText = Translator.Translate("8852", "Next");
            UploadCaption = Translator.TranslateToDo("Uploading...");

            // Its AddImage event opens the same picker as AddPictureCommand.
            _addImageItem = new AttachedObjectContainer { IsAddButton = true, AddImageSource = SvgIconLoader.GetStream(CoreIcons.Plus) };
            _addImageItem.AddImage += (sender, e) => HandleAddImage();
            SelectedImages = new ObservableCollection<AttachedObjectContainer>();
            IsNotUploading = true;
        }

        #region Bound properties

        public string Content { get; set; }
        public string SharePlaceHolder { get; set; }
        public string ShowRecieversText { get; set; }
        public bool IsTabBarVisible { get; set; }
        public bool AddPictureIsVisible => true;
        public bool AddContainerVisible { get; set; }
        public bool EntityContainerVisible { get; set; }
        public bool AttachmentContainerVisible { get; set; }
        public bool PictureContainerVisible { get; set; }
        public bool ReshareContainerVisible { get; set; }
        public List<KeyValuePair<SocialAttachmentType, string>> EntityTypes { get; }
        public KeyValuePair<SocialAttachmentType, string> SelectedEntityType { get; set; }
        public string EntityNameLabel { get; set; }
        public string AttachmentName { get; set; }
        public Stream AttachmentIcon { get; set; }
        public Stream EntityIcon { get; }
        public Stream PictureIcon { get; }
        public Stream BrowserIcon { get; }
        public Stream CancelIcon { get; }
        public ResharePreviewCellModel ReshareContainer { get; set; }
        /// <summary>
        /// Prepare and HandleCancelAddCommand replace this collection instead of clearing it. The
        /// property-change notification woven by PropertyChanged makes the view pick up the new
        /// collection.
        /// </summary>
        public ObservableCollection<AttachedObjectContainer> SelectedImages { get; set; }

        public bool IsNotUploading { get; set; }
        public string UploadCaption { get; set; }
        public bool ShowIndeterminateIndicator { get; set; }
        public bool ShowProgressIndicator { get; set; }
        public double UploadProgressValue { get; set; }

        public ICommand AddEntityCommand { get; }
        public ICommand AddPictureCommand { get; }
        public ICommand SelectEntityCommand { get; }
        public ICommand ShowReceiversCommand { get; }
        public ICommand CancelAddCommand { get; }
        public ICommand LoadedCommand { get; }

        #endregion

        /// <summary>
        /// Shared with the other pages of the composer; set by NewSocialPostMainViewModel.
        /// </summary>
        public SocialPostData PostData { get; set; }

        public PostParameter Parameter { get; set; }

        /// <summary>
        /// The popup page, used to ask where a picture comes from.
        /// </summary>
        public Page Page { get; set; }

        /// <summary>
        /// The entity the post links to; the add area then shows it instead of the entity picker.
        /// </summary>
        public AttachedObjectContainer SelectedEntity
        {
            get => _selectedEntity;
            set
            {
                // Setting null clears the name and icon but leaves the container flags for the
                // caller to reset.
                _selectedEntity = value;
                AttachmentContainerVisible = value != null;
                AttachmentName = value?.Title;
                // IconFor falls back to the post icon for kinds outside the picker's four.
                AttachmentIcon = value == null ? null : SvgIconLoader.GetStream(typeof(SocialIcons), IconFor(value.Type));
                if (value != null)
                {
                    // A chosen entity takes the picker's place in the add area.
                    EntityContainerVisible = false;
                    AddContainerVisible = true;
                }
            }
        }

        /// <summary>
        /// Sets the page up for a new post. Receivers already in PostData (a prefilled group) are
        /// kept; files handed in through the parameter (shared into the app) are added and
        /// uploaded.
        /// </summary>
        public void Prepare()
        {
            // A fresh id for this composing session.
            _feedId = Guid.NewGuid();
            IsTabBarVisible = true;
            AddContainerVisible = false;
            EntityContainerVisible = false;
            PictureContainerVisible = false;
            ReshareContainerVisible = false;
            // Goes through the setter, which also clears AttachmentName and AttachmentIcon.
            SelectedEntity = null;
            EntityNameLabel = Translator.Translate("8999", "Select");
            // Only the old tiles are dropped. PostData.SelectedEntities is not touched here, so
            // whatever the host put there survives.
            SelectedImages = new ObservableCollection<AttachedObjectContainer>();

            // Without a project the title is the plain prompt; with one, a colon and the ProjectId
            // are appended.
            if (string.IsNullOrEmpty(Parameter?.ProjectId))
            {
                SetTitle?.Invoke(this, Translator.Translate("42597", "Share an update"));
            }
            else
            {
                SetTitle?.Invoke(this, Translator.Translate("42597", "Share an update") + ": " + Parameter.ProjectId);
            }

            // Shared items without bytes are skipped. AddFile is async void and not awaited, so
            // several shared files upload at the same time.
            if (Parameter?.Data != null)
            {
                foreach (var attachment in Parameter.Data.Where(a => a?.Attachment != null))
                {
                    AddFile(attachment.Attachment, attachment.FileName);
                }
            }
        }

        /// <summary>
        /// Shows the entity picker: the type to link and the button that opens the search.
        /// </summary>
        public void HandleAddEntityCommand()
        {
            // Hides the tab bar and opens the add area on the entity picker.
            IsTabBarVisible = false;
            AddContainerVisible = true;
            EntityContainerVisible = true;
        }

        /// <summary>
        /// Asks for the camera or the library and adds what the user takes or picks.
        /// </summary>
        public async void HandleAddImage()
        {
            var camera = Translator.TranslateToDo("Take a photo");
            var library = Translator.TranslateToDo("Choose from library");
            // Without a popup page there is nothing to show the sheet on, so the library is used
            // directly.
            var choice = Page == null
                ? library
                : await Page.DisplayActionSheet(Translator.TranslateToDo("Add a photo"), Translator.Translate("1021", "Cancel"), null, camera, library);

            try
            {
                var media = CrossMedia.Current;
                List<MediaFile> files = null;
                // Cancelling the sheet, or choosing a source the device does not support, matches
                // neither branch, and files stays null.
                if (choice == camera && media.IsTakePhotoSupported)
                {
                    var photo = await media.TakePhotoAsync(new StoreCameraMediaOptions(), CancellationToken.None);
                    // A cancelled capture returns null and adds nothing.
                    files = photo == null ? null : new List<MediaFile> { photo };
                }
                else if (choice == library && media.IsPickPhotoSupported)
                {
                    files = await media.PickPhotosAsync(new PickMediaOptions(), CancellationToken.None);
                }

                // Each stream is read fully into memory and disposed before the next file, so the
                // upload works from the copied bytes.
                foreach (var file in files ?? new List<MediaFile>())
                {
                    using (var stream = file.GetStream())
                    {
                        UploadImageFromStream(stream, file.FileName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Picker and stream errors land here. Failures of the upload itself are caught
                // inside AddFile.
                await Utilities.HandleException(ex);
            }
        }

        /// <summary>
        /// Public entry for streams that carry no file name; a name is generated for them.
        /// </summary>
        public void UploadImageFromStream(Stream stream)
        {
            UploadImageFromStream(stream, null);
        }

        private void UploadImageFromStream(Stream stream, string fileName)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                // Without a name, the file is called MobileUpload_ followed by the local time as
                // yyyyMMddHHmmss and a .jpg extension, so it always counts as an image.
                AddFile(memory.ToArray(), fileName ?? $"MobileUpload_{DateTime.Now:yyyyMMddHHmmss}.jpg");
            }
        }

        /// <summary>
        /// Adds one photo or file to the post and uploads it. Until the server answers the tile
        /// shows it is saving and the post has no Identifier for it, which the composer reports
        /// as a missing photo.
        /// </summary>
        private async void AddFile(byte[] data, string fileName)
        {
            // The extension decides between an image tile and a file row, compared without regard
            // to case. "scan.PDF" gives ".pdf" and a paperclip row, while "IMG.HEIC" gives an
            // image tile. A null name counts as having no extension.
            var isImage = new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".heic" }.Contains(Path.GetExtension(fileName ?? "").ToLowerInvariant());
            var item = new AttachedObjectContainer
            {
                FeedID = _feedId,
                Title = fileName,
                Type = SocialAttachmentType.photo,
                IsPhoto = isImage,
                IsAttachment = !isImage,
                IsPhotoOrAttachment = true,
                IsSaving = true,
                Picture = isImage ? ImageSource.FromStream(() => new MemoryStream(data)) : null,
                AttachmentIconSource = SvgIconLoader.GetStream(CoreIcons.PaperClip),
                DeleteIconSource = SvgIconLoader.GetStream(CoreIcons.Cancel)
            };
            // The tile's delete button removes the file through the same path as a failed upload.
            item.DeleteImage += (sender, container) => RemoveFile(container);

            // Files can sit only beside other files and a project. If the list is missing, or
            // holds any other kind, it is first cut down to its project entries. For example,
            // [account, project] becomes [project], and then the new file is added.
            if (PostData.SelectedEntities == null || PostData.SelectedEntities.Any(e => e.Type != SocialAttachmentType.photo && e.Type != SocialAttachmentType.project))
            {
                PostData.SelectedEntities = PostData.SelectedEntities?.Where(e => e.Type == SocialAttachmentType.project).ToList() ?? new List<AttachedObjectContainer>();
            }

            PostData.SelectedEntities.Add(item);
            // Keeps the "+" tile last, so [A, +] becomes [A, B, +]. For the first file, Remove
            // finds nothing and simply returns false.
            SelectedImages.Remove(_addImageItem);
            SelectedImages.Add(item);
            SelectedImages.Add(_addImageItem);
            IsTabBarVisible = false;
            AddContainerVisible = true;
            PictureContainerVisible = true;

            try
            {
                // The user's social identity is sent with the upload. The returned id becomes the
                // Identifier the post refers to.
                var identifier = await _socialRepository.UploadImage(data, fileName, _applicationInfo.UserInfo.SocialIdentity.ToString());
                item.Identifier = identifier.ToString();
            }
            catch (Exception ex)
            {
                // A failed upload leaves no tile and no entry behind.
                RemoveFile(item);
                await Utilities.HandleException(ex);
            }

            // Cleared in both outcomes, so the tile stops showing that it is saving.
            item.IsSaving = false;
        }

        private void RemoveFile(AttachedObjectContainer item)
        {
            SelectedImages.Remove(item);
            PostData.SelectedEntities?.Remove(item);
            // When only the "+" tile is left, the whole add area is reset as if the user had
            // cancelled.
            if (!SelectedImages.Any(i => !i.IsAddButton))
            {
                HandleCancelAddCommand();
            }
        }

        /// <summary>
        /// Drops the photos, files, entity or reshare that were added; a project the post belongs
        /// to stays attached.
        /// </summary>
        private void HandleCancelAddCommand()
        {
            // Only a project entry whose Identifier equals Parameter.ProjectId survives; a project
            // with any other id is dropped as well. A null list stays null.
            PostData.SelectedEntities = PostData.SelectedEntities?.Where(e => e.Type == SocialAttachmentType.project && e.Identifier == Parameter?.ProjectId).ToList();
            SelectedImages = new ObservableCollection<AttachedObjectContainer>();
            SelectedEntity = null;
            EntityNameLabel = Translator.Translate("8999", "Select");
            AddContainerVisible = false;
            EntityContainerVisible = false;
            PictureContainerVisible = false;
            ReshareContainerVisible = false;
            IsTabBarVisible = true;
        }

        /// <summary>
        /// Shows the post being reshared; a reshare carries no other attachment.
        /// </summary>
        public void PrepareReshare(SocialPost post)
        {
            // A null post leaves the page unchanged.
            if (post == null)
            {
                return;
            }

            // PostData.SelectedEntities is not changed here.
            ReshareContainer = new ResharePreviewCellModel(post);
            ReshareContainerVisible = true;
            AddContainerVisible = true;
            IsTabBarVisible = false;
        }

        /// <summary>
        /// Starts a post to a group: the group is the first receiver.
        /// </summary>
        public void PreFillGroup(SocialGroup group)
        {
            // Skips null, and skips a group already among the receivers, matched by type and
            // identifier string, so calling twice adds it once. PostData.Receivers must already
            // exist.
            if (group != null && !PostData.Receivers.Any(r => r.Type == SocialReceiverType.group && r.SocialIdentifier == group.Identifier.ToString()))
            {
                PostData.Receivers.Add(new SocialReceiver
                {
                    Name = group.Title,
                    SocialIdentifier = group.Identifier.ToString(),
                    Type = SocialReceiverType.group
                });
            }
        }

        /// <summary>
        /// Puts the cursor in the text; with fillName the post starts with the person it is for.
        /// </summary>
        public void SetFocusToText(bool fillName)
        {
            // The name goes in only while the text is empty and the parameter has one. The
            // trailing space lets typing continue after it.
            if (fillName && string.IsNullOrEmpty(Content) && !string.IsNullOrEmpty(Parameter?.PersonFullName))
            {
                Content = Parameter.PersonFullName + " ";
            }

            // Does nothing until LoadedCommand has supplied the editor.
            _editor?.Focus();
        }

        public void OnBeforeClose()
        {
            // Takes focus off the editor before the page closes; does nothing if no editor was
            // captured.
            _editor?.Unfocus();
        }

        private static string IconFor(SocialAttachmentType type)
        {
            // Kinds outside the picker's four fall back to the post icon.
            switch (type)
            {
                case SocialAttachmentType.account:
                    return SocialIcons.Account;
                case SocialAttachmentType.document:
                    return SocialIcons.Document;
                case SocialAttachmentType.item:
                    return SocialIcons.Item;
                case SocialAttachmentType.project:
                    return SocialIcons.Project;
                default:
                    return SocialIcons.Post;
            }
        }
    }
}
