/*
 * Backs the note editor screen. OnInitialized prepares the media handler. It then either creates
 * an empty note of the notes type, or loads the note, registers it as opened and lists its
 * attachments with previews. The loaded HTML becomes the baseline for change detection. Saving
 * reads HTML from the bound editor, derives the subject, saves, links photos still pending,
 * broadcasts a notes refresh and goes back. Photos upload as soon as they are added. Each item's
 * UploadTask stays set until the photo is linked, which is how the first save of a new note finds
 * the photos it must link.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using Calvetro.Plugin.MediaHandler;
using Calvetro.Plugin.MediaHandler.Abstractions;
using Telerik.XamarinForms.RichTextEditor;
using TorveDor.Document.Constants;
using TorveDor.Document.Models;
using TorveDor.Document.Repositories;
using Xamarin.Forms;

namespace TorveDor.Document.ViewModels
{
    /// <summary>
    /// Edits one note of the current user, or writes a new one when Parameter is empty. The note's
    /// subject is the first line of its text. Photos added to a saved note are linked at once;
    /// those added to a new note are linked once the note is saved.
    /// </summary>
    public class NoteEditViewModel : BaseViewModel, INoteEditViewModel
    {
        /// <summary>
        /// Longest subject SubjectFromBody returns, in characters; longer first lines are cut to
        /// this length.
        /// </summary>
        private const int SubjectMaxLength = 80;

        private readonly INavigationService _navigationService;
        private readonly INotesRepository _notesRepository;
        private readonly IAttachmentRepository _attachmentRepository;
        private readonly IMedia _mediaHandler;
        /// <summary>
        /// Offers camera or library; its ButtonTapped handler starts AddPhotos with the matching
        /// source.
        /// </summary>
        private readonly ActionSheet _uploadOptions;
        private Models.Document _note;
        /// <summary>
        /// HTML the editor started with or last saved. The back check compares the editor's current
        /// HTML against it.
        /// </summary>
        private string _originalBody = string.Empty;
        private Guid _parameter;
        private RichTextSource _documentBody;
        private bool _isAttachmentsVisible;
        private ObservableCollection<AttachmentItem> _attachments;

        public Action<bool> EditorFocusChanged;

        public NoteEditViewModel(INavigationService navigationService, INotesRepository notesRepository, IAttachmentRepository attachmentRepository)
        {
            _navigationService = navigationService;
            _notesRepository = notesRepository;
            _attachmentRepository = attachmentRepository;
            _mediaHandler = CrossMedia.Current;

            AnalyticsScreenName = "NoteEdit";
            IsNavigationBarVisible = false;

            CancelButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Cancel), Translator.Translate("1021", "Cancel"))
            {
                Command = new Command(HandleCancelCommand)
            };
            SaveButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.OK), Translator.Translate("24522", "Save"))
            {
                Command = new Command(HandleSaveCommand)
            };
            Titlebar = new TitlebarViewModel(Translator.Translate("19582", "Notes"), true, false);
            Titlebar.AddRightButton(SaveButton);

            // Flips the attachments panel between open and closed.
            AttachmentsCommand = new Command(() => IsAttachmentsVisible = !IsAttachmentsVisible);
            AddImageCommand = new Command(() => _uploadOptions.Show());
            AttachmentSelectedCommand = new Command(HandleAttachmentSelectedCommand);

            AttachmentsLabel = Translator.Translate("445", "Attachments");
            ExpandIcon = SvgIconLoader.GetStream(CoreIcons.ChevronDown);
            CollapseIcon = SvgIconLoader.GetStream(CoreIcons.ChevronUp);
            AddImageSource = SvgIconLoader.GetStream(CoreIcons.Plus);
            DeleteIcon = SvgIconLoader.GetStream(CoreIcons.Delete);

            _uploadOptions = new ActionSheet { Caption = Translator.Translate("8343", "Add") };
            _uploadOptions.Buttons.Add(new ActionSheetItem("camera", Translator.Translate("40549", "Camera"), SvgIconLoader.GetStream(CoreIcons.Camera)));
            _uploadOptions.Buttons.Add(new ActionSheetItem("library", Translator.Translate("40548", "Photo library"), SvgIconLoader.GetStream(CoreIcons.Folder)));
            // The identifiers match the two buttons added above; any other identifier is ignored.
            _uploadOptions.ButtonTapped += (identifier, parameter, buttonParameter) =>
            {
                if ("camera".Equals(identifier))
                    AddPhotos(true);
                else if ("library".Equals(identifier))
                    AddPhotos(false);
            };

            // Starts empty, so counting and adding work before a note is loaded.
            Attachments = new ObservableCollection<AttachmentItem>();
        }

        #region PROPERTIES

        /// <summary>
        /// Id of the note to edit; Guid.Empty writes a new note.
        /// </summary>
        public Guid Parameter
        {
            get => _parameter;
            set => SetProperty(ref _parameter, value);
        }

        public TitlebarViewModel Titlebar { get; }
        public IconLabelButtonViewModel CancelButton { get; }
        public IconLabelButtonViewModel SaveButton { get; }

        public RichTextSource DocumentBody
        {
            get => _documentBody;
            set => SetProperty(ref _documentBody, value);
        }

        /// <summary>
        /// Set by the view. Saving and the back check read HTML from it, and saving does nothing
        /// while it is null.
        /// </summary>
        public RadRichTextEditor Editor { get; set; }
        /// <summary>
        /// Set by the view so a newly added photo can be scrolled into sight; while it is null the
        /// scroll is skipped.
        /// </summary>
        public CollectionView AttachmentsList { get; set; }

        public ObservableCollection<AttachmentItem> Attachments
        {
            get => _attachments;
            // Replacing the collection also refreshes the count properties, since they are
            // computed from it.
            set
            {
                if (Equals(_attachments, value))
                    return;

                _attachments = value;
                OnPropertyChanged();
                RaiseAttachmentsCountChanged();
            }
        }

        public bool IsAttachmentsVisible
        {
            get => _isAttachmentsVisible;
            set => SetProperty(ref _isAttachmentsVisible, value);
        }

        public string AttachmentsLabel { get; }
        /// <summary>
        /// Computed on read. Adding or removing items inside the collection raises nothing here, so
        /// that code must call RaiseAttachmentsCountChanged itself.
        /// </summary>
        public int AttachmentsCount => Attachments?.Count ?? 0;
        public bool IsAttachmentsCountVisible => AttachmentsCount > 0;

        public Stream ExpandIcon { get; }
        public Stream CollapseIcon { get; }
        public Stream AddImageSource { get; }
        public Stream DeleteIcon { get; }

        public ICommand AttachmentsCommand { get; }
        public ICommand AddImageCommand { get; }
        public ICommand AttachmentSelectedCommand { get; }

        #endregion

        #region LOADING

        protected override async void OnInitialized()
        {
            base.OnInitialized();
            IsLoading = true;

            try
            {
                // Runs first. If it throws, the note is not loaded and the error goes to the
                // general handler.
                await _mediaHandler.Initialize();

                if (Parameter == Guid.Empty)
                {
                    AnalyticsScreenName = "NewNote";
                    Titlebar.Title = Translator.Translate("43710", "New note");
                    // A new note exists only in memory until the first save. Its IsNew decides
                    // whether photos are linked at once or after saving.
                    _note = new Models.Document { Type = DocumentConstants.NotesDocumentType };
                }
                else
                {
                    _note = await _notesRepository.GetNote(Parameter);
                    // A note that cannot be found closes the screen; the finally block still
                    // clears the loading state.
                    if (_note == null)
                    {
                        await _navigationService.GoBack();
                        return;
                    }

                    _notesRepository.RegisterNoteOpened(_note.Id);
                    Titlebar.Title = _note.Subject;
                    await GetAttachments();
                }

                // A null body is stored as empty, so the baseline and the editor start from the
                // same text.
                _originalBody = _note.Body ?? string.Empty;
                DocumentBody = RichTextSource.FromString(_originalBody);
            }
            catch (Exception e)
            {
                await Utilities.HandleException(e);
            }
            finally
            {
                IsLoading = false;
            }
        }

        private async Task GetAttachments()
        {
            // A null list from the repository is treated as no attachments.
            var attachments = await _notesRepository.GetAttachmentList(_note.Id) ?? new List<AttachmentListItem>();
            var items = new ObservableCollection<AttachmentItem>();
            foreach (var attachment in attachments)
            {
                var visual = AttachmentVisualHelper.GetAttachmentVisualModelByExtension(attachment.AttachmentFileExtension);
                var item = NewAttachmentItem(attachment.AttachmentFileName, visual.IsImage);
                item.AttachmentId = attachment.Id;
                item.AttachmentType = attachment.AttachmentType;
                item.AttachmentURL = attachment.AttachmentURL;
                item.AttachmentIconColor = visual.Color;
                item.AttachmentIconSource = visual.Icon;
                // The download starts now and is kept on the item. Opening the attachment later
                // awaits this same task instead of downloading again.
                item.LoadPreviewTask = _notesRepository.GetAttachmentAsync(_note.Id, attachment.Id, attachment.AttachmentFileName);
                items.Add(item);
                // Not awaited, so all previews load side by side while the list fills.
                LoadPreview(item);
            }

            Attachments = items;
        }

        private async void LoadPreview(AttachmentItem item)
        {
            try
            {
                var bytes = await item.LoadPreviewTask;
                // Only image attachments get a preview; other files keep their type icon. The
                // factory makes a fresh stream over the bytes each time the image is read.
                if (item.IsImage && bytes != null)
                    item.Image = ImageSource.FromStream(() => new MemoryStream(bytes));
            }
            catch (Exception)
            {
                // A preview that fails to load leaves the file icon in place.
            }

            // Cleared even after a failed load, so the loading indicator does not stay on.
            item.IsLoading = false;
        }

        /// <summary>
        /// Shared by loaded and newly added attachments, so both start in the loading state and get
        /// the same delete command.
        /// </summary>
        private AttachmentItem NewAttachmentItem(string fileName, bool isImage)
        {
            return new AttachmentItem
            {
                AttachmentFileName = fileName,
                IsImage = isImage,
                IsAttachment = !isImage,
                IsLoading = true,
                DeleteIconSource = DeleteIcon,
                DeleteImageCommand = new Command(item => HandleDeleteImageCommand((AttachmentItem)item))
            };
        }

        #endregion

        #region SAVING

        private async void HandleSaveCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "SaveTapped");
            // Nothing is saved before the note has loaded or while no editor is attached.
            if (_note == null || Editor == null)
                return;

            IsLoading = true;
            try
            {
                // Read before saving, because the saved note is no longer new.
                var isNew = _note.IsNew;
                _note.Body = await Editor.GetHtmlAsync();
                _note.Subject = SubjectFromBody(_note.Body);

                var saved = await _notesRepository.SaveNote(_note);
                // A null result leaves the screen open; the finally block still ends loading.
                if (saved == null)
                    return;

                if (isNew)
                {
                    // Photos added before the note existed are linked to its new id now.
                    foreach (var item in Attachments.Where(a => a.UploadTask != null).ToList())
                        await LinkAttachment(saved.Id, item);
                }

                // The saved copy and its body become the current note and the new baseline.
                _note = saved;
                _originalBody = saved.Body ?? string.Empty;
                // Tells screens that listen on NotesRefreshKey to reload notes.
                MessagingCenter.Send(this, DocumentConstants.NotesRefreshKey);
                await _navigationService.GoBack();
            }
            catch (Exception e)
            {
                await Utilities.HandleException(e);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// The first non-empty line of the note's text, without markup, cut to the subject's
        /// length; a note without text is called "New note".
        /// </summary>
        public static string SubjectFromBody(string html)
        {
            // Line-ending tags become line breaks. For example, "<p>Groceries</p><p>milk</p>"
            // turns into "<p>Groceries\n<p>milk\n", which yields the subject "Groceries" in the
            // next steps. Self-closing forms such as "<br/>" match too.
            var text = Regex.Replace(html ?? string.Empty, @"<\s*(br|/p|/div|/li|/h\d)\s*/?>", "\n", RegexOptions.IgnoreCase);
            // All remaining tags are removed and entities decoded, e.g. "&amp;" becomes "&".
            text = System.Net.WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty));
            // Lines are trimmed and blank ones skipped, so text of only whitespace yields no line.
            var line = text.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0);
            if (string.IsNullOrEmpty(line))
                return Translator.Translate("43710", "New note");

            // A first line of 100 characters is cut to its first 80.
            return line.Length > SubjectMaxLength ? line.Substring(0, SubjectMaxLength) : line;
        }

        private async void HandleCancelCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "CancelTapped");
            await BackButtonAsync();
        }

        public override bool OnBackButtonPressed()
        {
            // Not awaited. The method returns true at once, and the async check decides later
            // whether to leave.
            BackButtonAsync();
            return true;
        }

        /// <summary>
        /// Leaves at once when the text is unchanged; else asks whether to drop the changes.
        /// </summary>
        private async Task BackButtonAsync()
        {
            // With no editor the baseline is used, so the screen closes without asking.
            var body = Editor != null ? await Editor.GetHtmlAsync() : _originalBody;
            // Any difference in the HTML, even in markup alone, counts as a change and hands over
            // to ShowChangedMessageOnBackButtonPress.
            if (!string.Equals(body ?? string.Empty, _originalBody))
                ShowChangedMessageOnBackButtonPress(_navigationService);
            else
                await _navigationService.GoBack();
        }

        public override void OnViewDestroyed()
        {
            // Cancels the pending repository calls when the view goes away.
            _notesRepository.Cancel();
            _attachmentRepository.Cancel();
            base.OnViewDestroyed();
        }

        #endregion

        #region ATTACHMENTS

        private async void AddPhotos(bool fromCamera)
        {
            // Closes the sheet before the picker opens.
            _uploadOptions.Close();
            AnalyticsCore.SendEvent(AnalyticsScreenName, fromCamera ? "AddPhotoTapped" : "AddFromLibraryTapped");
            try
            {
                var files = new List<MediaFile>();
                // The camera path also needs a camera present. A null library result keeps the
                // empty list, so nothing is uploaded. When the chosen source is unsupported, a
                // permissions message is shown and nothing is added.
                if (fromCamera && _mediaHandler.IsTakePhotoSupported && _mediaHandler.IsCameraAvailable)
                    files.Add(await _mediaHandler.TakePhotoAsync(new StoreCameraMediaOptions { DefaultCamera = CameraDevice.Rear }, CancellationToken.None));
                else if (!fromCamera && _mediaHandler.IsPickPhotoSupported)
                    files = await _mediaHandler.PickPhotosAsync(new PickMediaOptions { RotateImage = true }, CancellationToken.None) ?? files;
                else
                {
                    await Utilities.ShowMessage("You are unable to use this feature. Please provide permissions in the Device->Settings->Apps");
                    return;
                }

                // Uploads run one after another in the order the files were picked; null entries
                // are skipped.
                foreach (var file in files.Where(f => f != null))
                    await UploadPhoto(await file.GetStreamAsync(), file.FileName);
            }
            catch (Exception e)
            {
                await Utilities.HandleException(e);
            }
        }

        private async Task UploadPhoto(Stream stream, string fileName)
        {
            var bytes = Utilities.StreamToByteArray(stream);
            // A photo with no name gets a timestamped .jpg name.
            if (string.IsNullOrEmpty(fileName))
                fileName = $"Attachment-{DateTime.Now:yyyy-MM-dd-HH-mm-ss}.jpg";

            var visual = AttachmentVisualHelper.GetmAttachmentVisualModel(fileName);
            var item = NewAttachmentItem(fileName, visual.IsImage);
            // New id for this upload. It is used to cancel the upload and later to link it to the
            // note.
            item.MessageId = Guid.NewGuid();
            // Text after the last dot. A name without a dot gives the whole name as its extension.
            item.AttachmentExtension = fileName.Split('.').Last();
            item.AttachmentIconColor = visual.Color;
            item.AttachmentIconSource = visual.Icon;
            // The preview shows the local bytes at once. LoadPreviewTask holds the same bytes, so
            // opening the photo needs no download.
            item.Image = ImageSource.FromStream(() => new MemoryStream(bytes));
            item.LoadPreviewTask = Task.FromResult(bytes);
            item.IsUploading = true;
            // Added before uploading so the photo appears straight away. The count properties are
            // raised by hand because Add raises nothing on this view model.
            Attachments.Add(item);
            RaiseAttachmentsCountChanged();
            IsAttachmentsVisible = true;
            AttachmentsList?.ScrollTo(item, null, ScrollToPosition.MakeVisible, true);

            try
            {
                item.UploadTask = _attachmentRepository.UploadAttachment(new Attachment
                {
                    MessageID = item.MessageId,
                    FileName = fileName,
                    Extension = item.AttachmentExtension,
                    Data = bytes
                }, item.MessageId);

                // A null upload result clears UploadTask, so the photo is never linked. Otherwise
                // a saved note links it now. A new note leaves UploadTask set for
                // HandleSaveCommand to pick up.
                if (await item.UploadTask == null)
                    item.UploadTask = null;
                else if (!_note.IsNew)
                    await LinkAttachment(_note.Id, item);
            }
            catch (TaskCanceledException)
            {
                // The photo was deleted while it was uploading.
            }
            catch (Exception e)
            {
                await Utilities.HandleException(e);
            }

            // Reached after any outcome, so the upload and loading indicators always end.
            item.IsUploading = false;
            item.IsLoading = false;
        }

        private async Task LinkAttachment(Guid noteId, AttachmentItem item)
        {
            await _notesRepository.LinkAttachment(noteId, item.MessageId, item.AttachmentFileName, item.AttachmentExtension);
            // Clearing UploadTask marks the photo as linked, so a later save does not link it
            // again.
            item.UploadTask = null;
            MessagingCenter.Send(this, DocumentConstants.NotesRefreshKey);
        }

        /// <summary>
        /// Removes the photo from the list; a running upload is cancelled and a linked attachment
        /// is unlinked from the note.
        /// </summary>
        private async void HandleDeleteImageCommand(AttachmentItem item)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "DeleteAttachmentTapped");
            // Removed first, so the list updates at once whether or not the server calls succeed.
            Attachments.Remove(item);
            RaiseAttachmentsCountChanged();

            // Only an upload still running is cancelled, identified by its MessageId.
            if (item.IsUploading)
                _attachmentRepository.Cancel(item.MessageId);

            try
            {
                // AttachmentId is set only in GetAttachments. Photos added on this screen never
                // get one there, so no unlink call is made for them.
                if (item.AttachmentId != Guid.Empty)
                {
                    await _notesRepository.UnlinkAttachment(item.AttachmentId);
                    MessagingCenter.Send(this, DocumentConstants.NotesRefreshKey);
                }
            }
            catch (Exception e)
            {
                await Utilities.HandleException(e);
            }
        }

        private async void HandleAttachmentSelectedCommand(object selected)
        {
            // Anything that is not an attachment item is ignored, including null when the
            // selection is cleared.
            if (!(selected is AttachmentItem item))
                return;

            AnalyticsCore.SendEvent(AnalyticsScreenName, "AttachmentSelected");
            try
            {
                // Attachments of the two URL-based types checked here open through the external
                // launcher. Everything else is opened from the bytes of its preview task,
                // downloaded or uploaded.
                if (!string.IsNullOrEmpty(item.AttachmentURL) && (item.AttachmentType == AttachmentType.OneDrive || item.AttachmentType == AttachmentType.VirtualDoc))
                    await Xamarin.Essentials.Launcher.OpenAsync(new Uri(item.AttachmentURL));
                else if (item.LoadPreviewTask != null)
                    FileHelper.LaunchFile(await item.LoadPreviewTask, item.AttachmentFileName);
            }
            catch (Exception e)
            {
                await Utilities.HandleException(e);
            }
        }

        /// <summary>
        /// Raised by hand after items are added or removed, since both properties are computed from
        /// the collection.
        /// </summary>
        private void RaiseAttachmentsCountChanged()
        {
            OnPropertyChanged(nameof(AttachmentsCount));
            OnPropertyChanged(nameof(IsAttachmentsCountVisible));
        }

        #endregion
    }
}
