/*
 * View model for a bar that shows a request's attachment count and opens an attachment editor
 * popup. RedrawAttachments must run before the other members that use the editor, because it
 * creates the AttachmentEditorViewModel that they all forward to. The editor's list-change event
 * refreshes the count text and is then re-raised from this class. SetMode only switches between
 * the edit block and the shadow block, and RedrawAttachments decides visibility, height and
 * colours.
 */
#region

using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveTix.App;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels;
using CyveTix.Synergy.Interfaces;
using TorveDor.Request.Controls.Cells.CellModels;
using TorveDor.Request.Controls.Views;
using TorveDor.Request.Repositories;
using TorveDor.Request.ViewModels;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

#endregion

namespace TorveDor.Request.Controls.ViewModels
{
	public class AttachmentBarViewModel : BaseUserControl<AttachmentBarView>
	{
		private readonly IApplicationInfo _applicationInfo;
		private readonly IRequestRepository _requestRepository;
		private readonly INavigationService _navigationService;
		private Models.Request _currentRequest;
		/// <summary>
		/// Replaced with a new instance on every RedrawAttachments call, so it is null until the
		/// first call.
		/// </summary>
		private AttachmentEditorViewModel _attachmentEditor;
		private readonly IMediaHandler _mediaHandler;

		public AttachmentBarViewModel(IApplicationInfo applicationInfo, IRequestRepository requestRepository,
			INavigationService navigationService, IMediaHandler mediaHandler)
		{
			_mediaHandler = mediaHandler;

			_applicationInfo = applicationInfo;
			_requestRepository = requestRepository;
			_navigationService = navigationService;

			AttachmentCommand = new Command(HandleAttachmentCommand);
		}
		
		/// <summary>
		/// Forwards to the current editor, so it reflects only the editor built by the latest
		/// redraw.
		/// </summary>
		public IEnumerable<AttachmentCellModel> NewlyUploadedAttachments => _attachmentEditor.NewlyUploadedAttachments;

		private string _attachmentText;
		public string AttachmentText
		{
			get { return _attachmentText; }
			set
			{
				// Raises PropertyChanged only on a real ordinal change, which avoids redundant
				// binding updates.
				if (string.Equals(_attachmentText, value, System.StringComparison.Ordinal))
				{
					return;
				}

				_attachmentText = value;
				OnPropertyChanged();
			}
		}

		private bool _areAttachmentsVisible;
		public bool AreAttachmentsVisible
		{
			get { return _areAttachmentsVisible; }
			set
			{
				if (_areAttachmentsVisible == value)
				{
					return;
				}

				_areAttachmentsVisible = value;
				OnPropertyChanged();
			}
		}

		private Color _borderColor;
		public Color BorderColor
		{
			get { return _borderColor; }
			set
			{
				if (_borderColor == value)
				{
					return;
				}

				_borderColor = value;
				OnPropertyChanged();
			}
		}

		private Color _backgroundColor;
		public Color BackgroundColor
		{
			get { return _backgroundColor; }
			set
			{
				if (_backgroundColor == value)
				{
					return;
				}

				_backgroundColor = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Copied into the editor only when RedrawAttachments builds it, so changes made later
		/// apply from the next redraw.
		/// </summary>
		private string _uploadFileNamePrefix;
		public string UploadFileNamePrefix
		{
			get { return _uploadFileNamePrefix; }
			set
			{
				if (string.Equals(_uploadFileNamePrefix, value, System.StringComparison.Ordinal))
				{
					return;
				}

				_uploadFileNamePrefix = value;
				OnPropertyChanged();
			}
		}

		private bool _shadowBlockVisible;
		public bool ShadowBlockVisible
		{
			get { return _shadowBlockVisible; }
			set
			{
				if (_shadowBlockVisible == value)
				{
					return;
				}

				_shadowBlockVisible = value;
				OnPropertyChanged();
			}
		}

		private bool _editBlockVisible;
		public bool EditBlockVisible
		{
			get { return _editBlockVisible; }
			set
			{
				if (_editBlockVisible == value)
				{
					return;
				}

				_editBlockVisible = value;
				OnPropertyChanged();
			}
		}

		private double _controlHeight;
		public double ControlHeight
		{
			get { return _controlHeight; }
			set
			{
				if (_controlHeight == value)
				{
					return;
				}

				_controlHeight = value;
				OnPropertyChanged();
			}
		}

		public Stream ChevronRightIcon => SvgIconLoader.GetStream(CyveTix.App.Constants.CoreIcons.ChevronRight);

		public ICommand AttachmentCommand { get; }

		public event System.EventHandler AttachmentsListChanged;

		/// <summary>
		/// View mode shows the shadow block and hides the edit block, and every other mode does the
		/// reverse.
		/// </summary>
		public void SetMode(CardMode mode)
		{
			if (mode == CardMode.View)
			{
				EditBlockVisible = false;
				ShadowBlockVisible = true;

				return;
			}
			EditBlockVisible = true;
			ShadowBlockVisible = false;
		}

		public async Task PrefillAttachment(AttachmentData attachment)
		{
			await _attachmentEditor.PreFillAttachment(attachment);
		}

		public void ClearNewAttachments()
		{
			_attachmentEditor.ClearNewAttachments();
		}

		public void RedrawAttachments(Models.Request currentRequest, CardMode mode)
		{
			// Any mode other than New or View counts as editing, and only editing can get the
			// mandatory highlight.
			var isEdit = mode != CardMode.New && mode != CardMode.View;
			_currentRequest = currentRequest;
			_attachmentEditor = new AttachmentEditorViewModel(_applicationInfo, _requestRepository, _mediaHandler,
				_currentRequest, _currentRequest.IsNew)
			{
				UploadFileNamePrefix = UploadFileNamePrefix
			};
			// The text is rebuilt before the event is forwarded, so listeners already see the
			// updated count.
			_attachmentEditor.AttachmentsListChanged += (sender, args) =>
			{
				CreateAttachmentText();
				AttachmentsListChanged?.Invoke(this, System.EventArgs.Empty);
			};

			var serverVersion = _applicationInfo.ServerInfo.ServerVersion;

			// Servers below 253 always show the bar, while newer servers show it only when
			// Attachments is non-null. For example, version 250 with null Attachments is shown,
			// but version 260 with null Attachments is hidden with height 0.
			if (serverVersion < 253 || (serverVersion >= 253 && _currentRequest.Attachments != null))
			{
				CreateAttachmentText();
				AreAttachmentsVisible = true;
				ControlHeight = 56;
				// Mandatory colours need edit mode, non-null Attachments and IsMandatory all at
				// once; otherwise the neutral white style is used.
				if (isEdit && _currentRequest.Attachments != null && _currentRequest.Attachments.IsMandatory)
				{
					BackgroundColor = (Color) Application.Current.Resources["MandatoryLightColor"];
					BorderColor = (Color) Application.Current.Resources["MandatoryColor"];
				}
				else
				{
					BackgroundColor = Color.White;
					BorderColor = (Color) Application.Current.Resources["NeutralLight"];
				}
			}
			else
			{
				AreAttachmentsVisible = false;
				// A height of zero collapses the control while it is hidden.
				ControlHeight = 0;
			}
		}

		private void HandleAttachmentCommand()
		{
			CyveTix.Helpers.AnalyticsCore.SendEvent("AttachmentBar", "OpenEditor");
			// The editor instance itself is the popup's view model, so popup edits land in the
			// state this bar reads.
			_navigationService.ShowPopUp<IAttachmentEditorViewModel>(_attachmentEditor);
		}

		private void CreateAttachmentText()
		{
			// Builds the count followed by the translated label, so a count of 3 gives "3" plus
			// the label.
			AttachmentText =
				$"{_currentRequest.AttachmentCount} {Translator.Translate("445", "Attachments")}";
		}
	}
}
