/*
 * Keeps the attachment list of one survey question in step with ISurveyRepository. OnInitialized
 * fetches the list only when the question already has an attachments ID. HandleAddCommand opens
 * the image picker and hands the chosen image to Upload, which reports progress back through
 * OnProgress. DeleteAttachment and Tapped act on single cells. Every successful upload or delete
 * raises AttachmentsListChanged, and loading, uploading and deleting each end by rechecking the
 * empty state from Items.Count.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources;
using CyveTix.App;
using CyveTix.Helpers;
using CyveTix.Synergy.Interfaces;
using DryIoc;
using TorveDor.Request.Controls.Cells.CellModels;
using TorveDor.Request.Controls.ViewModels;
using TorveDor.Survey.Models;
using TorveDor.Survey.Repositories;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace TorveDor.Survey.Controls.ViewModels
{
    /// <summary>
    /// The attachments of a survey question: lists, opens, deletes and adds them. The question's
    /// AnswerAttachmentsID groups its attachments; the first upload gives the question one and saves it.
    /// Shown in the Request module's AttachmentEditorView, whose bindings it offers.
    /// </summary>
    public class AttachmentEditorViewModel : BasePopupViewModel, IAttachmentEditorViewModel, IAttachmentActions, IUploadProgress
    {
        private readonly IApplicationInfo _applicationInfo;
        private readonly ISurveyRepository _surveyRepository;
        /// <summary>
        /// The caller's own question object: Upload sets its AnswerAttachmentsID in place, so
        /// whoever passed it in sees the change.
        /// </summary>
        private readonly SurveyQuestion _question;

        public AttachmentEditorViewModel(IApplicationInfo applicationInfo, ISurveyRepository surveyRepository, SurveyQuestion question)
        {
            _applicationInfo = applicationInfo;
            _surveyRepository = surveyRepository;
            _question = question;
            AnalyticsScreenName = "SurveyAttachments";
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

        protected override async void OnInitialized()
        {
            base.OnInitialized();
            // A question without an attachments ID has no attachments yet, so nothing is fetched
            // and the empty-state check runs at once.
            if (_question?.AnswerAttachmentsID == null)
            {
                CheckNoDataFound(Items.Count, false);
                return;
            }

            IsLoading = true;
            try
            {
                var attachments = await _surveyRepository.GetAttachmentListAsync(_question.AnswerAttachmentsID.Value);
                // The list is replaced as a whole; its cells are built the same way Upload builds
                // them, with the true flag and this view model.
                Items = new ObservableCollection<AttachmentCellModel>(attachments.Select(a => new AttachmentCellModel(a, true, this)));
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }
            CheckNoDataFound(Items.Count, false);
            IsLoading = false;
        }

        public void OnProgress(double progress)
        {
            // The bound value is always set on the main thread, whatever thread the repository
            // reports progress from.
            Device.BeginInvokeOnMainThread(() => UploadProgressValue = progress);
        }

        private async void HandleAddCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "AddTapped");
            // A media handler is resolved on each tap and initialised before any event handler is
            // attached to it.
            var mediaHandler = IoC.Container.Resolve<IMediaHandler>();
            await mediaHandler.Initialize();

            // These are named local functions so that Stop can detach exactly these delegates;
            // whichever of Finished or Cancelled fires first unhooks both and cleans up, so one
            // pick leads to at most one upload.
            void Finished(object sender, Stream image)
            {
                Stop();
                // Not awaited, because Upload catches its own failures. The name is the prefix, or
                // Attachment when none is set, then the local time as yyyy-MM-dd HH.mm.ss, and it
                // always ends in .jpg.
                _ = Upload(image, $"{UploadFileNamePrefix ?? "Attachment"} {DateTime.Now:yyyy-MM-dd HH.mm.ss}.jpg");
            }

            void Cancelled(object sender, EventArgs e) => Stop();

            void Stop()
            {
                mediaHandler.ImageFinished -= Finished;
                mediaHandler.ImageCancelled -= Cancelled;
                mediaHandler.CleanUp();
            }

            // Handlers are attached before the picker opens, so a result raised while
            // PickFromLibrary is still running is caught.
            mediaHandler.ImageFinished += Finished;
            mediaHandler.ImageCancelled += Cancelled;
            mediaHandler.PickFromLibrary();
        }

        private async Task Upload(Stream file, string fileName)
        {
            UploadVisible = true;
            UploadProgressValue = 0;
            try
            {
                var messageId = await _surveyRepository.UploadAttachment(file, this);
                // A null message ID adds nothing and raises no event, but the upload bar is still
                // hidden below.
                if (messageId.HasValue)
                {
                    // The attachments ID is created only on the first successful upload. The
                    // question is saved before the attachment is linked to that ID, and isNew is
                    // passed to SaveAttachmentToQuestion as well.
                    var isNew = _question.AnswerAttachmentsID == null;
                    if (isNew)
                    {
                        _question.AnswerAttachmentsID = Guid.NewGuid();
                        await _surveyRepository.SaveSurveyQuestion(_question);
                    }

                    // The last dot splits the name: "Photo 10.15.30.jpg" gives the name "Photo
                    // 10.15.30" and the extension "jpg".
                    var extension = Path.GetExtension(fileName)?.TrimStart('.') ?? string.Empty;
                    var name = Path.GetFileNameWithoutExtension(fileName);
                    var item = await _surveyRepository.SaveAttachmentToQuestion(_question.AnswerAttachmentsID.Value.ToString(), Guid.NewGuid(), messageId.Value, name, extension, isNew);
                    Items.Add(new AttachmentCellModel(item, true, this));
                    AttachmentsListChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }

            // Runs after a success, a null ID or a handled exception alike, so the progress view
            // is hidden in each case.
            UploadVisible = false;
            CheckNoDataFound(Items.Count, false);
        }

        public async void DeleteAttachment(AttachmentCellModel cell)
        {
            try
            {
                // The cell leaves the list only when the repository reports that the delete
                // succeeded; the empty state is rechecked either way.
                if (await _surveyRepository.DeleteAttachment(cell.Id))
                {
                    Items.Remove(cell);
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
            try
            {
                // The file name is rebuilt from the cell's parts, so Report and pdf give
                // Report.pdf; it is used both for the request and for the temp file.
                var fileName = $"{cell.AttachmentFileName}.{cell.AttachmentFileExtension}";
                // A cell without a document ID passes Guid.Empty.
                var data = await _surveyRepository.GetAttachmentAsync(cell.DocumentId ?? Guid.Empty, cell.Id, fileName);
                // Written to the temp folder under that name, so an earlier file there with the
                // same name is overwritten.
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
