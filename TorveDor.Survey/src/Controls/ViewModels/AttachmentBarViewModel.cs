/*
 * Drives the attachment bar shown under a survey question. RedrawAttachments must run for each
 * question before PrefillAttachment, ClearNewAttachments or the attachment command, because it
 * builds the AttachmentEditorViewModel those members use. It also sets the bar's visibility,
 * height and colors from the question's AnswerAddAttachment flag. AttachmentText is filled with an
 * attachment count fetched through the survey repository. When the editor reports a list change,
 * the count is recomputed and the bar raises its own AttachmentsListChanged, and tapping the bar
 * opens the editor as a popup.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels;
using CyveTix.Helpers;
using CyveTix.Synergy.Interfaces;
using TorveDor.Survey.Controls.Views;
using TorveDor.Survey.Helpers;
using TorveDor.Survey.Models;
using TorveDor.Survey.Repositories;
using Xamarin.Forms;

namespace TorveDor.Survey.Controls.ViewModels
{
    /// <summary>
    /// The AttachmentBar ViewModel.
    /// </summary>
    public class AttachmentBarViewModel : BaseUserControl<AttachmentBarView>
    {
        private readonly IApplicationInfo _applicationInfo;
        private readonly ISurveyRepository _surveyRepository;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// The question passed to the latest RedrawAttachments call.
        /// </summary>
        private SurveyQuestion _currentRequest;
        /// <summary>
        /// Built anew on every RedrawAttachments call and null until the first one, so every member
        /// that forwards to it depends on that call having happened.
        /// </summary>
        private AttachmentEditorViewModel _attachmentEditor;
        private string attachmentText;
        private bool areAttachmentsVisible;
        private Color borderColor;
        private Color backgroundColor;
        private string uploadFileNamePrefix;
        private bool shadowBlockVisible;
        private bool editBlockVisible;
        private double controlHeight;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="applicationInfo"></param>
        /// <param name="surveyRepository"></param>
        /// <param name="navigationService"></param>
        public AttachmentBarViewModel(IApplicationInfo applicationInfo, ISurveyRepository surveyRepository, INavigationService navigationService)
        {
            // Get-only property, so it can only be set here; HandleAttachmentCommand uses it as
            // the analytics screen name.
            AnalyticsScreenName = "SurveyAttachmentBar";
            // Only sets bindable flags, so running it before the dependencies are stored is
            // harmless.
            SetMode();
            _applicationInfo = applicationInfo;
            _surveyRepository = surveyRepository;
            _navigationService = navigationService;
            AttachmentCommand = new Command(HandleAttachmentCommand);
        }

        /// <summary>
        /// Text that show's thenumber of attachments.
        /// </summary>
        public string AttachmentText
        {
            get { return attachmentText; }
            set
            {
                // Ordinal comparison means a value equal to the current one, including null after
                // null, raises no PropertyChanged. The other setters follow the same change-only
                // pattern.
                if (string.Equals(attachmentText, value, StringComparison.Ordinal)) return;
                attachmentText = value;
                OnPropertyChanged(BackingFieldHelper.GetPropertyName(() => AttachmentText));
            }
        }

        /// <summary>
        /// Whether the attachments are shown.
        /// </summary>
        public bool AreAttachmentsVisible
        {
            get { return areAttachmentsVisible; }
            set
            {
                if (areAttachmentsVisible == value) return;
                areAttachmentsVisible = value;
                OnPropertyChanged(BackingFieldHelper.GetPropertyName(() => AreAttachmentsVisible));
            }
        }

        /// <summary>
        /// Color to paint the controls border.
        /// </summary>
        public Color BorderColor
        {
            get { return borderColor; }
            set
            {
                if (borderColor == value) return;
                borderColor = value;
                OnPropertyChanged(BackingFieldHelper.GetPropertyName(() => BorderColor));
            }
        }

        /// <summary>
        /// Color to paint the controls background.
        /// </summary>
        public Color BackgroundColor
        {
            get { return backgroundColor; }
            set
            {
                if (backgroundColor == value) return;
                backgroundColor = value;
                OnPropertyChanged(BackingFieldHelper.GetPropertyName(() => BackgroundColor));
            }
        }

        /// <summary>
        ///  UploadFileNamePrefix.
        /// </summary>
        public string UploadFileNamePrefix
        {
            get { return uploadFileNamePrefix; }
            set
            {
                if (string.Equals(uploadFileNamePrefix, value, StringComparison.Ordinal)) return;
                uploadFileNamePrefix = value;
                OnPropertyChanged(BackingFieldHelper.GetPropertyName(() => UploadFileNamePrefix));
            }
        }

        /// <summary>
        /// Shows shadow.
        /// </summary>
        public bool ShadowBlockVisible
        {
            get { return shadowBlockVisible; }
            set
            {
                if (shadowBlockVisible == value) return;
                shadowBlockVisible = value;
                OnPropertyChanged(BackingFieldHelper.GetPropertyName(() => ShadowBlockVisible));
            }
        }

        /// <summary>
        /// Shows edit blocks.
        /// </summary>
        public bool EditBlockVisible
        {
            get { return editBlockVisible; }
            set
            {
                if (editBlockVisible == value) return;
                editBlockVisible = value;
                OnPropertyChanged(BackingFieldHelper.GetPropertyName(() => EditBlockVisible));
            }
        }

        /// <summary>
        /// Height of the entire Control.
        /// </summary>
        public double ControlHeight
        {
            get { return controlHeight; }
            set
            {
                // Exact double comparison is enough here because the only values assigned in this
                // class are the constants 40 and 0.
                if (controlHeight == value) return;
                controlHeight = value;
                OnPropertyChanged(BackingFieldHelper.GetPropertyName(() => ControlHeight));
            }
        }

        /// <summary>
        /// ICommand for command binding to the custom controls listview
        /// </summary>
        public ICommand AttachmentCommand { get; }

        /// <summary>
        /// String for analytics screen name
        /// </summary>
        public string AnalyticsScreenName { get; }

        /// <summary>
        /// Event called when attachment list changes
        /// </summary>
        public event EventHandler AttachmentsListChanged;

        /// <summary>
        /// Sets the mode of the AttachmentBarViewModel.
        /// </summary>
        public void SetMode()
        {
            // All three flags start as true, so the bar begins shown until RedrawAttachments
            // decides otherwise.
            EditBlockVisible = true;
            ShadowBlockVisible = true;
            AreAttachmentsVisible = true;
        }

        /// <summary>
        /// Adds the attachment to the listview.
        /// </summary>
        /// <param name="attachment"></param>
        /// <returns></returns>
        public async Task PrefillAttachment(AttachmentData attachment)
        {
            // Awaits the editor's prefill for the current question. It needs a prior
            // RedrawAttachments, or _attachmentEditor is still null.
            await _attachmentEditor.PreFillAttachment(attachment);
        }


        /// <summary>
        /// Clears any new attachments.
        /// </summary>
        public void ClearNewAttachments()
        {
            // Forwards to the editor built by the last RedrawAttachments call.
            _attachmentEditor.ClearNewAttachments();
        }

        /// <summary>
        /// Rebuilds the attachments for a question. 
        /// </summary>
        /// <param name="currentRequest"></param>
        public void RedrawAttachments(SurveyQuestion currentRequest)
        {
            const bool old = true;
            // Stored before the editor is built so the editor and the later checks see the same
            // question.
            _currentRequest = currentRequest;
            // The prefix is copied only at creation, so changing UploadFileNamePrefix afterwards
            // does not reach this editor until the next redraw.
            _attachmentEditor = new AttachmentEditorViewModel(_applicationInfo, _surveyRepository, _currentRequest)
            {
                UploadFileNamePrefix = UploadFileNamePrefix
            };
            // Hook up the attachment list changed command
            _attachmentEditor.AttachmentsListChanged += (sender, args) =>
            {
                // Need to refresh the MobileQuestion
                CreateAttachmentText(currentRequest);
                // The lambda captures this call's currentRequest, so the recount targets the
                // question the editor was built for.
                AttachmentsListChanged?.Invoke(this, EventArgs.Empty);
            };

            var versionFactor = _applicationInfo.ServerInfo.ServerVersion;

            // Comparing a bool? to true sends both null and false to the hidden branch.
            if (_currentRequest.AnswerAddAttachment == true)
            {
                CreateAttachmentText(currentRequest);
                AreAttachmentsVisible = true;
                // A fixed 40-unit bar while attachments are allowed; the count text is filled in
                // asynchronously by CreateAttachmentText.
                ControlHeight = 40;
                if (old)
                {
                    if (_currentRequest.AnswerAddAttachment.HasValue && _currentRequest.AnswerAddAttachment.Value)
                    {
                        // The keys must exist in the application resources and hold Color values,
                        // or the lookup or cast throws.
                        BackgroundColor = (Color)Application.Current.Resources["MandatoryLightColor"];
                        BorderColor = (Color)Application.Current.Resources["MandatoryColor"];
                    }
                    else
                    {
                        BackgroundColor = Color.White;
                        BorderColor = (Color)Application.Current.Resources["NeutralLight"];
                    }
                }
                else
                {
                    BackgroundColor = Color.White;
                    BorderColor = (Color)Application.Current.Resources["NeutralLight"];
                }
            }
            else
            {
                // A height of 0 collapses the bar; the colors keep whatever the previous question
                // set.
                AreAttachmentsVisible = (false);
                ControlHeight = 0;
            }
        }
        /// <summary>
        /// Accesses the underlying svg/png icon.
        /// </summary>
        public Stream PaperClipIcon => SvgIconLoader.GetStream(CyveTix.App.Constants.CoreIcons.PaperClip);

        private void HandleAttachmentCommand()
        {
            // The analytics event is sent before the popup opens, under the screen name set in the
            // constructor.
            AnalyticsCore.SendEvent(AnalyticsScreenName, "OpenAttachments");
            // Shows the editor instance from the last redraw, so the popup edits that question's
            // attachments.
            _navigationService.ShowPopUp<IAttachmentEditorViewModel>(_attachmentEditor);
        }

        /// <summary>
        /// Because this method is async void, callers continue without waiting, and AttachmentText
        /// changes only once the count arrives. For example, a count of 3 gives "3 " followed by
        /// the translated label.
        /// </summary>
        private async void CreateAttachmentText(SurveyQuestion currentRequest)
        {
            var count = await GetAttachmentList(currentRequest);
            AttachmentText = $"{count} {Translator.Translate("445", "Attachments")}";
        }

        private async Task<int> GetAttachmentList(SurveyQuestion currentRequest)
        {
            var AttachmentCount = 0;
            // A missing attachments id becomes Guid.Empty, which skips the repository call and
            // yields a count of 0.
            var attachmentsId = currentRequest.AnswerAttachmentsID.GetValueOrDefault();
            try
            {
                if (!(attachmentsId.Equals(Guid.Empty)))
                {
                    var attachmentList = await _surveyRepository.GetAttachmentListAsync(attachmentsId);
                    // Counts by enumerating the returned list, so only an enumerable result is
                    // needed.
                    foreach (var attachmentListItem in attachmentList)
                    {
                        AttachmentCount++;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including one from the repository, is passed to the shared handler
                // and reported as zero attachments rather than thrown to CreateAttachmentText.
                await Utilities.HandleException(e);
                return 0;
            }
            return AttachmentCount;
        }
    }
}
