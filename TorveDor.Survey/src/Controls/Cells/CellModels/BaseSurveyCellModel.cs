/*
 * Serves as the base for survey question cells. It wraps one SurveyQuestion and copies its code,
 * text, group, mandatory flags and remark into bindable properties, while subclasses supply
 * ApplyChanges, Refresh and IsAnswered for their answer type. Whenever a cell appears, Redraw
 * rebuilds the attachment editor, recounts the attachments and asks the subclass to refresh its
 * display. SaveQuestion pushes the subclass answer and the remark into the shared SurveyQuestion,
 * stores it through ISurveyRepository when there is something to save, and then notifies
 * listeners. The attachment command saves first and then opens the editor popup, and the generic
 * subclass records the view cell type and the initial visibility.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.App.Constants;
using TorveDor.Survey.Controls.ViewModels;
using IAttachmentEditorViewModel = TorveDor.Request.Controls.ViewModels.IAttachmentEditorViewModel;
using TorveDor.Survey.Models;
using TorveDor.Survey.Repositories;
using CyveTix.Helpers;
using TorveDor.Request.Repositories;
using CyveTix.Synergy.Interfaces;
using Xamarin.Forms;

namespace TorveDor.Survey.Controls.Cells.CellModels
{
    public abstract class BaseSurveyCellModel : BaseCellModel
    {

        /// <summary>
        /// Shared with the subclasses, which write answers into it through ApplyChanges;
        /// RedrawAttachments reassigns it from its argument.
        /// </summary>
        public SurveyQuestion _surveyQAItem;
        /// <summary>
        /// Created anew in every RedrawAttachments call and null until the first one;
        /// HandleAttachmentCommand passes it to the popup as it stands.
        /// </summary>
        private AttachmentEditorViewModel _attachmentEditor;
        protected readonly ISurveyRepository _surveyRepository;
        protected readonly INavigationService _navigationService;
        protected readonly IApplicationInfo _applicationInfo;

        /// <summary>
        /// A public delegate field rather than an event; SaveQuestion calls it after a successful
        /// repository save.
        /// </summary>
        public EventHandler<SurveyQuestion> OnValueChanged;

        #region constructor

        public BaseSurveyCellModel(SurveyQuestion surveyQAItem, ISurveyRepository surveyRepository, INavigationService navigationService)
        {
            _surveyRepository = surveyRepository;
            _navigationService = navigationService;
            // Resolved from the container during construction, so IApplicationInfo must be
            // registered before any cell is built.
            _applicationInfo = IoC.Container.Resolve<IApplicationInfo>();

            _surveyQAItem = surveyQAItem;

            QuestionCode = surveyQAItem.QuestionCode;
            Question = surveyQAItem.Question;
            GroupNumber = surveyQAItem.SurveyGroupNr;
            // A question counts as mandatory if any of the answer, attachment or remark flags is
            // set.
            IsMandatory = surveyQAItem.AnswerMandatory || surveyQAItem.AnswerMandatoryAttachment || surveyQAItem.AnswerMandatoryRemark;
            // Handed on to each attachment editor in RedrawAttachments.
            UploadFileNamePrefix = Translator.Translate("31617", "Attachment");

            RemarksText = _surveyQAItem.AnswerAdditionalRemark;

            #region commands

            AttachmentCommand = new Command(HandleAttachmentCommand);

            #endregion
        }

        #endregion

        #region bindable properties
        /// <summary>
        /// Raised with this cell as sender whenever the current attachment editor reports a list
        /// change.
        /// </summary>
        public event EventHandler AttachmentsListChanged;

		private string _attachmentText;
        public string AttachmentText
        {
            get {return _attachmentText;}
            set
            {
                if(string.Equals(_attachmentText, value, StringComparison.Ordinal))
                    return;

                _attachmentText = value;
                Update(nameof(AttachmentText));
            }
        }

        public Stream PaperClipIcon => SvgIconLoader.GetStream(CoreIcons.PaperClip);

        private string _remarksText;
        public string RemarksText
        {
            get => _remarksText;
            set
            {
                if (string.Equals(_remarksText, value, StringComparison.Ordinal))
                    return;

                _remarksText = value;
                // RemarksAreEmpty is computed from RemarksText, so it is announced on each remark
                // change too.
                Update(nameof(RemarksAreEmpty));
                Update(nameof(RemarksText));
            }
        }

        private string _question;
        public string Question
        {
            get => _question;
            set
            {
                if (string.Equals(_question, value, StringComparison.Ordinal)) 
                    return;
                
                _question = value;
                Update(nameof(Question));
            }
        }

        private string _questionCode;
        public string QuestionCode
        {
            get => _questionCode;
            set
            {
                if (string.Equals(_questionCode, value, StringComparison.Ordinal)) 
                    return;
                
                _questionCode = value;
                Update(nameof(QuestionCode));
            }
        }

        private long _groupNumber;
        public long GroupNumber
        {
            get => _groupNumber;
            set
            {
                if (_groupNumber == value) 
                    return;
                
                _groupNumber = value;
                Update(nameof(GroupNumber));
            }
        }

        private TextQuestionCellModel _questionTypeText;
        public TextQuestionCellModel QuestionTypeText
        {
            get => _questionTypeText;
            set
            {
                if (Equals(_questionTypeText, value)) 
                    return;
                
                _questionTypeText = value;
                Update(nameof(QuestionTypeText));
            }
        }

        private string _uploadFileNamePrefix; 
        public string UploadFileNamePrefix
        {
           get => _uploadFileNamePrefix;
           set {
                if (string.Equals(_uploadFileNamePrefix, value, StringComparison.Ordinal))
                    return;

                _uploadFileNamePrefix = value;
                Update(nameof(UploadFileNamePrefix));
            }
        }

		private Color _backgroundColor;
		public Color BackgroundColor
		{
			get { return _backgroundColor; }
			set
			{
				if (_backgroundColor == value) return;
				_backgroundColor = value;
				Update(nameof(BackgroundColor));
			}
		}

		private Color _borderColor;
		public Color BorderColor
		{
			get { return _borderColor; }
			set
			{
				if (_borderColor == value) return;
				_borderColor = value;
				Update(nameof(BorderColor));
			}
		}

		private string _caption;
		public string Caption
		{
			get => _caption;
			set
			{
				if (string.Equals(_caption, value, StringComparison.Ordinal))
					return;

				_caption = value;
				Update(nameof(Caption));
			}
		}

		private string _answerText;
		public string AnswerText
		{
			get => _answerText;
			set
			{
				if (string.Equals(_answerText, value, StringComparison.Ordinal))
					return;

				_answerText = value;
				Update(nameof(AnswerText));
			}
		}

        private string _answerChoice;
        public string AnswerChoice
        {
            get => _answerChoice;
            set
            {
                if (string.Equals(_answerChoice, value, StringComparison.Ordinal))
                    return;

                _answerChoice = value;
                Update(nameof(AnswerChoice));
            }
        }

        private int? _answerNumber;
        public int? AnswerNumber
        {
            get => _answerNumber;
            set
            {
                if (_answerNumber == value)
                    return;

                _answerNumber = value;
                Update(nameof(AnswerNumber));
            }
        }

		private float? _answerAmount;
		public float? AnswerAmount
		{
			get => _answerAmount;
			set
			{
				if (_answerAmount == value)
					return;

				_answerAmount = value;
				Update(nameof(AnswerAmount));
			}
		}

		private bool _remarksIsVisible;
		public bool RemarksIsVisible
		{
			get => _remarksIsVisible;
			set
			{
				if (_remarksIsVisible == value)
					return;

				_remarksIsVisible = value;
				Update(nameof(RemarksIsVisible));
			}
		}

		private bool _attachmentsIsVisible;
		public bool AttachmentsIsVisible
		{
			get => _attachmentsIsVisible;
			set
			{
				if (_attachmentsIsVisible == value)
					return;

				_attachmentsIsVisible = value;
				Update(nameof(AttachmentsIsVisible));
			}
		}

        /// <summary>
        /// Translated on every read; there is no stored value or change notification.
        /// </summary>
        public string RemarksPlaceHolder => Translator.Translate("40917", "Additional remarks");
        public bool RemarksAreEmpty => string.IsNullOrWhiteSpace(RemarksText);

        private bool _isMandatory;
        public bool IsMandatory
        {
            get => _isMandatory;
            set
            {
                if (_isMandatory == value)
                    return;

                _isMandatory = value;
                Update(nameof(IsMandatory));
            }
        }

		public Stream MandatoryIcon => SvgIconLoader.GetStream(CoreIcons.CircleAsterisk);

		#endregion

		#region overrides

		/// <summary>
		/// Abstract hooks. SaveQuestion calls ApplyChanges before saving, and Redraw calls Refresh
		/// after the attachments are rebuilt.
		/// </summary>
		public abstract void ApplyChanges();
        public abstract void Refresh();
        public abstract bool IsAnswered {get;}

        /// <summary>
        /// Each time the cell appears it is redrawn, so the attachment count is fetched again and
        /// the subclass refreshes its display.
        /// </summary>
        public override void OnCellAppearing()
        {
            base.OnCellAppearing();

            Redraw();
        }

        public virtual void Redraw()
        {
            RedrawAttachments(_surveyQAItem);
            Refresh();
        }

        /// <summary>
        /// Applies the subclass answer and the remark to _surveyQAItem, then saves only when the
        /// item reports an answer or the remark has text; otherwise nothing is sent and nobody is
        /// notified. Every exception is caught, and ignoreResult skips the error handler. The
        /// method returns true on every path, including a failed save.
        /// </summary>
        public async Task<bool> SaveQuestion(bool ignoreResult = false)
        {
            ApplyChanges();
            
            _surveyQAItem.AnswerAdditionalRemark = RemarksText;

            try
            {
                // This checks the item's own IsAnswered, not the cell's abstract IsAnswered.
                if (_surveyQAItem.IsAnswered || !string.IsNullOrWhiteSpace(RemarksText))
                {
                    var surveyResponse = await _surveyRepository.SaveSurveyResponse(_surveyQAItem);
                    // The ID from the save response is kept on the item, so the item carries the
                    // ID of its stored response.
                    _surveyQAItem.SurveyResponseID = surveyResponse.SurveyResponseID;

                    OnValueChanged?.Invoke(this, _surveyQAItem);

					// Send message that the answer has been changed
					MessagingCenter.Instance.Send(this, "QuestionAnswered");
				}
			}
			catch (Exception ex)
			{
				if (!ignoreResult)
				{
					await Utilities.HandleException(ex);
				}
			}

          return true;
        }

        #endregion


        protected virtual string GetFocusFieldName()
        {
            return "";
        }

        /// <summary>
        /// Returns null when the cell has no view yet; the element is looked up under
        /// GetFocusFieldName.
        /// </summary>
        public VisualElement GetElementByName(string name)
        {
            var viewcell = GetViewCell();
            if (viewcell == null)
                return null;

            return viewcell.FindByName<VisualElement>(GetFocusFieldName());
        }

        /// <summary>
        /// Fire-and-forget: it finds the Entry named by GetFocusFieldName and queues its Focus call
        /// on the main thread from a worker task. Without a view cell or a matching Entry, nothing
        /// gets focus.
        /// </summary>
        public async void SetFocus()
        {
            var viewcell = GetViewCell();
            Entry entry = viewcell?.FindByName<Entry>(GetFocusFieldName());

            await Task.Run(() =>
            {
                Task.Delay(1);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    entry?.Focus();
                });
            });

            return;
        }

        /// <summary>
        /// Counts the attachments of the question's attachment set by enumerating the repository
        /// result. A null AnswerAttachmentsID becomes Guid.Empty through GetValueOrDefault, so both
        /// null and empty skip the lookup and give 0. A failure is passed to the error handler and
        /// also gives 0.
        /// </summary>
        private async Task<int> GetAttachmentList(SurveyQuestion currentRequest)
        {
            int AttachmentCount = 0;

            try
            {
                if (!currentRequest.AnswerAttachmentsID.GetValueOrDefault().Equals(Guid.Empty))
                {
                    foreach (var attachment in await _surveyRepository.GetAttachmentListAsync((Guid)currentRequest.AnswerAttachmentsID))
                    {
                        AttachmentCount += 1;
                    }
                }
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
                return 0;
            }
            return AttachmentCount;
        }

        /// <summary>
        /// async void, so AttachmentText changes only after the count arrives and callers do not
        /// wait for it. For a count of 3 it becomes "3 " followed by the translated attachment
        /// word.
        /// </summary>
        private async void CreateAttachmentText(SurveyQuestion currentRequest)
        {
            var attachmentCount = await GetAttachmentList(currentRequest);

            AttachmentText = $"{attachmentCount} {Translator.Translate("445", "Attachments")}";
        }

        /// <summary>
        /// Builds a fresh AttachmentEditorViewModel for the question on every call and subscribes
        /// to its list changes, then sets visibility and colours from AnswerAddAttachment.
        /// </summary>
        private void RedrawAttachments(SurveyQuestion currentRequest)
        {
            var ShowAttachmentsMarker = true;

            _surveyQAItem = currentRequest;

            _attachmentEditor = new AttachmentEditorViewModel(_applicationInfo, _surveyRepository, _surveyQAItem)
            {
                UploadFileNamePrefix = UploadFileNamePrefix
            };

            // On any change in the editor, the count text is rebuilt and the change is re-raised
            // to this cell's own listeners.
            _attachmentEditor.AttachmentsListChanged += (sender, args) =>
            {
                CreateAttachmentText(currentRequest);
                AttachmentsListChanged?.Invoke(this, EventArgs.Empty);
            };

            var version = _applicationInfo.ServerInfo.ServerVersion;

            // Compared with == true, so a null AnswerAddAttachment counts as false and hides the
            // attachment area.
            if (_surveyQAItem.AnswerAddAttachment == true)
            {
                CreateAttachmentText(currentRequest);
                AttachmentsIsVisible = true;

                if (ShowAttachmentsMarker)
                {
                    // On this path AnswerAddAttachment is true, so the mandatory background and
                    // border colours from the app resources are applied.
                    if ((bool)_surveyQAItem.AnswerAddAttachment)
                    {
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
                AttachmentsIsVisible = false;
        }

        #region commands

        public ICommand AttachmentCommand { get; }
        /// <summary>
        /// async void: the question is saved before the popup opens. The analytics event is sent
        /// after the save whether or not it succeeded, because SaveQuestion catches its own
        /// exceptions.
        /// </summary>
        private async void HandleAttachmentCommand()
        {
            await SaveQuestion();
            AnalyticsCore.SendEvent("Survey", "OpenAttachments");
            _navigationService.ShowPopUp<IAttachmentEditorViewModel>(_attachmentEditor);
        }

        #endregion
    }

    /// <summary>
    /// Ties a cell model to its view cell type T, which is recorded as CellType; the base
    /// constructor has already set _surveyQAItem when this body runs.
    /// </summary>
    public abstract class BaseSurveyCellModel<T> : BaseSurveyCellModel where T : Xamarin.Forms.ViewCell
    {
        protected BaseSurveyCellModel(SurveyQuestion question, ISurveyRepository surveyRepository, INavigationService navigationService) : base(question, surveyRepository, navigationService)
        {
            CellType = typeof(T);
            // Both flags are nullable, so only an explicit true shows the attachment and remark
            // areas.
            AttachmentsIsVisible = _surveyQAItem.AnswerAddAttachment == true;
            RemarksIsVisible = _surveyQAItem.AnswerAddRemark == true;
        }
        /// <summary>
        /// Returns no field name; subclasses such as AmountQuestionCellModel override it again to
        /// name their entry.
        /// </summary>
        protected override string GetFocusFieldName()
        {
            return "";
        }
    }
}
