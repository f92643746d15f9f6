/*
 * Manages the attachment list of one request in a popup. For a saved request it loads the server
 * list on initialization and links each upload at once. For a new request it keeps uploads in a
 * private list that the caller reads and later clears. Adding runs through the media handler:
 * HandleAddCommand subscribes to its finished and cancelled events, whichever fires unsubscribes
 * both, and a picked image goes to Upload. Uploads and deletions update Items and the request's
 * AttachmentCount, then raise AttachmentsListChanged for the owner.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources;
using CyveTix.Helpers;
using CyveTix.Synergy.Interfaces;
using TorveDor.Request.Controls.Cells.CellModels;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace TorveDor.Request.Controls.ViewModels
{
    /// <summary>
    /// The attachments of a request: lists them, opens, deletes and adds them. A file added to a
    /// saved request is linked at once; one added to a new request waits in
    /// NewlyUploadedAttachments until the request is saved.
    /// </summary>
    public class AttachmentEditorViewModel : BasePopupViewModel, IAttachmentEditorViewModel, IAttachmentActions, IUploadProgress
    {
        private readonly IApplicationInfo _applicationInfo;
        private readonly IRequestRepository _requestRepository;
        private readonly IMediaHandler _mediaHandler;
        private readonly Models.Request _request;
        private readonly bool _isNew;
        /// <summary>
        /// Holds the cells uploaded during this session for a new request. The load appends them
        /// after the server list, and they are the only cells ClearNewAttachments removes.
        /// </summary>
        private readonly List<AttachmentCellModel> _newlyUploaded = new List<AttachmentCellModel>();

        public AttachmentEditorViewModel(IApplicationInfo applicationInfo, IRequestRepository requestRepository, IMediaHandler mediaHandler, Models.Request request, bool isNew)
        {
            _applicationInfo = applicationInfo;
            _requestRepository = requestRepository;
            _mediaHandler = mediaHandler;
            _request = request;
            _isNew = isNew;
            AnalyticsScreenName = "RequestAttachments";
            SetTitle(Translator.Translate("445", "Attachments"));

            Items = new ObservableCollection<AttachmentCellModel>();
            AddButton = new RoundButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Plus))
            {
                Command = new Command(HandleAddCommand)
            };
        }

        public event EventHandler AttachmentsListChanged;

        public string UploadFileNamePrefix { get; set; }

        public ObservableCollection<AttachmentCellModel> Items { get; set; }

        public RoundButtonViewModel AddButton { get; }

        public bool UploadVisible { get; set; }

        public bool IsNotUploading => !UploadVisible;

        public double UploadProgressValue { get; set; }

        public string UploadCaption => Translator.Translate("31617", "Attachment");

        public IEnumerable<AttachmentCellModel> NewlyUploadedAttachments => _newlyUploaded;

        /// <summary>
        /// Editable when the request or its attachment list is missing. A read-only list makes the
        /// loaded cells read-only, while uploaded cells are always created editable.
        /// </summary>
        private bool IsEditable => _request?.Attachments == null || !_request.Attachments.IsReadOnly;

        protected override async void OnInitialized()
        {
            base.OnInitialized();
            // A new request has nothing on the server, so only the no-data check runs.
            if (_isNew || _request == null)
            {
                CheckNoDataFound(Items.Count, false);
                return;
            }

            IsLoading = true;
            try
            {
                var attachments = await _requestRepository.GetAttachmentListAsync(_request.RequestId);
                // Server cells come first, with any cells uploaded during this session appended
                // after them.
                Items = new ObservableCollection<AttachmentCellModel>(attachments.Select(a => new AttachmentCellModel(a, IsEditable, this)).Concat(_newlyUploaded));
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }
            CheckNoDataFound(Items.Count, false);
            IsLoading = false;
        }

        /// <summary>
        /// An attachment shared into the app becomes the first file of the new request.
        /// </summary>
        public async System.Threading.Tasks.Task PreFillAttachment(AttachmentData attachment)
        {
            if (attachment?.Attachment != null)
            {
                // The byte array is wrapped in a memory stream and takes the same upload path as a
                // picked image.
                await Upload(new MemoryStream(attachment.Attachment), attachment.FileName);
            }
        }

        public void ClearNewAttachments()
        {
            // Only this session's uploads leave Items; cells loaded from the server stay.
            foreach (var cell in _newlyUploaded)
            {
                Items.Remove(cell);
            }
            _newlyUploaded.Clear();
        }

        public void OnProgress(double progress)
        {
            // Progress callbacks are moved onto the main thread before the bound value is changed.
            Device.BeginInvokeOnMainThread(() => UploadProgressValue = progress);
        }

        private async void HandleAddCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "AddTapped");
            await _mediaHandler.Initialize();
            // Handlers are attached after Initialize, and each outcome detaches both before
            // anything else happens.
            _mediaHandler.ImageFinished += HandleImageFinished;
            _mediaHandler.ImageCancelled += HandleImageCancelled;
            _mediaHandler.PickFromLibrary();
        }

        private void HandleImageCancelled(object sender, EventArgs e)
        {
            StopListening();
        }

        private async void HandleImageFinished(object sender, Stream image)
        {
            StopListening();
            // Example: with no prefix set, a pick at 14:05:09 is named 'Attachment', then the
            // date, then '14.05.09.jpg'. Dots replace colons in the time.
            var fileName = $"{UploadFileNamePrefix ?? "Attachment"} {DateTime.Now:yyyy-MM-dd HH.mm.ss}.jpg";
            await Upload(image, fileName);
        }

        private void StopListening()
        {
            _mediaHandler.ImageFinished -= HandleImageFinished;
            _mediaHandler.ImageCancelled -= HandleImageCancelled;
            _mediaHandler.CleanUp();
        }

        private async System.Threading.Tasks.Task Upload(Stream file, string fileName)
        {
            UploadVisible = true;
            UploadProgressValue = 0;
            try
            {
                // A null message ID leaves the list and the count unchanged, but the progress view
                // still hides below.
                var messageId = await _requestRepository.UploadAttachment(file, this);
                if (messageId.HasValue)
                {
                    // Splits the name for the server: 'Photo 1.jpg' becomes the name 'Photo 1' and
                    // the extension 'jpg'.
                    var extension = Path.GetExtension(fileName)?.TrimStart('.') ?? string.Empty;
                    var name = Path.GetFileNameWithoutExtension(fileName);
                    AttachmentListItem item;
                    if (_isNew)
                    {
                        item = new AttachmentListItem { Id = messageId.Value, AttachmentFileName = name, AttachmentFileExtension = extension };
                    }
                    else
                    {
                        // For a saved request, the item returned by the server backs the cell
                        // instead of one built locally.
                        item = await _requestRepository.SaveAttachmentToRequest(_request.RequestId, messageId.Value, name, extension, false);
                        _request.AttachmentCount++;
                    }

                    var cell = new AttachmentCellModel(item, true, this);
                    if (_isNew)
                    {
                        _newlyUploaded.Add(cell);
                        _request.AttachmentCount++;
                    }
                    Items.Add(cell);
                    AttachmentsListChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }

            // Reached after success or failure, so the progress view always hides.
            UploadVisible = false;
            CheckNoDataFound(Items.Count, false);
        }

        public async void DeleteAttachment(AttachmentCellModel cell)
        {
            try
            {
                // A session upload is only dropped locally and never sent to the server delete.
                // Any other cell leaves the list only if the server confirms the delete.
                if (_newlyUploaded.Remove(cell) || await _requestRepository.DeleteAttachment(cell.Id))
                {
                    Items.Remove(cell);
                    // Clamped so the count never goes below zero.
                    _request.AttachmentCount = Math.Max(0, _request.AttachmentCount - 1);
                    AttachmentsListChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }
            CheckNoDataFound(Items.Count, false);
        }

        public async void Tapped(AttachmentCellModel cell)
        {
            // A cell without a document ID cannot be fetched, so the tap does nothing.
            if (!cell.DocumentId.HasValue)
            {
                return;
            }

            try
            {
                var fileName = $"{cell.AttachmentFileName}.{cell.AttachmentFileExtension}";
                var data = await _requestRepository.GetAttachmentAsync(cell.DocumentId.Value, cell.Id, fileName);
                // The file is written to the temp folder under its own name, replacing any earlier
                // file of that name, and is then passed to the platform launcher to open.
                var path = Path.Combine(Path.GetTempPath(), fileName);
                File.WriteAllBytes(path, data);
                await Xamarin.Essentials.Launcher.OpenAsync(new Uri(path));
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }
        }
    }
}
