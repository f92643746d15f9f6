/*
 * View model for a remarks screen that shows the existing remarks and lets the user append a new
 * remark or switch to the full editor. OnInitialized copies settings from Parameter, so Parameter
 * must be set first, and then picks a layout by mode. The add command joins the old and new text,
 * optionally with a timestamp header. It then either uploads the result through the repository or
 * only hands it to the callback, and navigates back. The back button compares the current text
 * with the original to decide between leaving directly and showing the changed-message prompt.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.Helpers;
using TorveDor.Request.Constants;
using TorveDor.Request.Helpers;
using TorveDor.Request.Repositories;
using CyveTix.App.ViewModels.BaseClasses;
using Xamarin.Forms;

namespace TorveDor.Request.Controls.ViewModels
{
	public class RemarkEditorViewModel : BaseViewModel, IRemarkEditorViewModel
	{
		string _userName;
		RemarkEditorMode _mode;
		/// <summary>
		/// Copied from Parameter in OnInitialized; when true, the added remark gets a timestamp
		/// line before it.
		/// </summary>
		bool _useTimeStamp;
		readonly INavigationService _navigationService;
		readonly IRequestRepository _repository;
		/// <summary>
		/// Set only by SetNormalRemarksMode; also read by the AddedRemarksText setter, so a frozen
		/// editor never shows the edit button again.
		/// </summary>
		private bool _isFrozen;
		private bool _fromEdit;
		/// <summary>
		/// The remarks as passed in, kept for the unsaved-change check in OnBackButtonPressed.
		/// </summary>
		private string _originalValue;
		TitlebarViewModel _Titlebar;
		public TitlebarViewModel Titlebar
		{
			get => _Titlebar;
			set
			{
				if (Equals(_Titlebar, value))
				{
					return;
				}
				_Titlebar = value;
				OnPropertyChanged(nameof(Titlebar));
			}
		}

		RemarkEditorParameter _Parameter;
		public RemarkEditorParameter Parameter
		{
			get => _Parameter;
			set
			{
				if (Equals(_Parameter, value))
				{
					return;
				}
				_Parameter = value;
				OnPropertyChanged(nameof(Parameter));
			}
		}

		public string AddedRemarksWatermark => Translator.Translate("37345", "add remarks");
		public Stream SendIcon => SvgIconLoader.GetStream(typeof(RequestIcons), RequestIcons.Paperplane);

		IconLabelButtonViewModel _EditButton;
		public IconLabelButtonViewModel EditButton
		{
			get => _EditButton;
			set
			{
				if (Equals(_EditButton, value))
				{
					return;
				}
				_EditButton = value;
				OnPropertyChanged(nameof(EditButton));
			}
		}

		bool _AddedRemarksWatermarkVisible;
		public bool AddedRemarksWatermarkVisible
		{
			get => _AddedRemarksWatermarkVisible;
			set
			{
				if (_AddedRemarksWatermarkVisible == value)
				{
					return;
				}
				_AddedRemarksWatermarkVisible = value;
				OnPropertyChanged(nameof(AddedRemarksWatermarkVisible));
			}
		}

		string _FullRemarksText;
		public string FullRemarksText
		{
			get => _FullRemarksText;
			set
			{
				if (string.Equals(_FullRemarksText, value, StringComparison.Ordinal))
				{
					return;
				}
				_FullRemarksText = value;
				OnPropertyChanged(nameof(FullRemarksText));
			}
		}

		string _SaveLabel;
		public string SaveLabel
		{
			get => _SaveLabel;
			set
			{
				if (string.Equals(_SaveLabel, value, StringComparison.Ordinal))
				{
					return;
				}
				_SaveLabel = value;
				OnPropertyChanged(nameof(SaveLabel));
			}
		}
		
		bool _IsAddRemarkFieldVisible;
		public bool IsAddRemarkFieldVisible
		{
			get => _IsAddRemarkFieldVisible;
			set
			{
				if (_IsAddRemarkFieldVisible == value)
				{
					return;
				}
				_IsAddRemarkFieldVisible = value;
				OnPropertyChanged(nameof(IsAddRemarkFieldVisible));
			}
		}
		
		FlexBasis _AddRemarksFieldHeight;
		public FlexBasis AddRemarksFieldHeight
		{
			get => _AddRemarksFieldHeight;
			set
			{
				if (Equals(_AddRemarksFieldHeight, value))
				{
					return;
				}
				_AddRemarksFieldHeight = value;
				OnPropertyChanged(nameof(AddRemarksFieldHeight));
			}
		}
		
		string _addedRemarksText;

		public string AddedRemarksText
		{
			get => _addedRemarksText;
			set
			{
				if(string.Equals(_addedRemarksText, value, StringComparison.Ordinal))
				{
					return;
				}
				_addedRemarksText = value;
				OnPropertyChanged(nameof(AddedRemarksText));
				// The constructor assigns AddedRemarksText before EditButton is created, so the
				// null check is needed there.
				if (EditButton!=null)
				{
					// The edit button shows only while nothing is typed and the editor is not
					// frozen; typing "x" hides it, clearing it shows it again.
					EditButton.ControlVisible = string.IsNullOrWhiteSpace(AddedRemarksText) && !_isFrozen;
				}
			}
		}

		bool _addCommentFocused;

		public bool AddCommentFocused
		{
			get => _addCommentFocused;
			set
			{
				if (_addCommentFocused == value)
				{
					return;
				}
				
				_addCommentFocused = value;
				OnPropertyChanged(nameof(AddCommentFocused));
				// The watermark appears only when the field is both empty and unfocused.
				AddedRemarksWatermarkVisible = string.IsNullOrWhiteSpace(AddedRemarksText) && !_addCommentFocused;
				// The field grows to 90 while focused and shrinks to 40 after losing focus; the
				// first height of 48 comes from OnInitialized.
				AddRemarksFieldHeight = !value ? new FlexBasis(40, false) : new FlexBasis(90, false);
			}
		}
		
		public ICommand AddCommentCommand { get; }
		private async void HandleAddCommentCommand()
		{
			  // Returns early while an earlier add is still running, so repeated taps do not
			  // upload twice.
			  if (IsLoading)
			  {
			    return;
			  }
			  AnalyticsCore.SendEvent("RemarksEditor", "AddCommentTapped");
			  IsLoading = true;
			  // Example: full "A", added "B" gives "A\n\nB", or "A\n\n<stamp>\nB " with a
			  // timestamp, ending in a space; with empty full text no blank-line separator is
			  // added.
			  string newRemarkText = FullRemarksText;
			  if (!string.IsNullOrEmpty(newRemarkText))
			      newRemarkText += "\n\n";
			  newRemarkText += _useTimeStamp
			    ? $"{FullRemarkEditorViewModel.GenerateTimeStamp(_userName)}\n{AddedRemarksText} "
			    : AddedRemarksText;
			  // For a request the text is uploaded, and the returned id goes to the callback;
			  // otherwise nothing is stored here.
			  if (Parameter.ForRequest)
			  {
			    try
			    {
			      var newRemarkGuid = await _repository.UploadRemarks(newRemarkText);
			      Parameter?.Callback?.RemarkUploaded(newRemarkText, newRemarkGuid, Parameter.IsWorkflowRemarks);
			      await _navigationService.GoBack();
			    }
			    catch (Exception e)
			    {
			      // IsLoading is reset only on failure so the user can retry; on success it stays
			      // set while the screen closes.
			      await Utilities.HandleException(e);
			      IsLoading = false;
			    }
			  }
			  else
			  {
			    Parameter?.Callback?.RemarkDone(newRemarkText);
			    await _navigationService.GoBack();
			  }
		}
		
		public ICommand EditCommand { get; }

		private void HandleEditCommand()
		{
			if (IsLoading)
			{
				return;
			}

			// Leaves this screen, then opens the full editor with the same Parameter, so the full
			// editor takes its place.
			_navigationService.GoBack(false);
			_navigationService.NavigateTo<IFullRemarkEditorViewModel>(Parameter);
		}

		/// <summary>
		/// Both texts start empty; the edit button is built after them and placed on the title bar.
		/// </summary>
		public RemarkEditorViewModel(INavigationService navigationService, IRequestRepository repository)
		{
			FullRemarksText = string.Empty;
			AddedRemarksText = string.Empty;
			EditCommand = new Command(HandleEditCommand);
			AddCommentCommand = new Command(HandleAddCommentCommand);
			AnalyticsScreenName = "RemarkEditor";
			_navigationService = navigationService;
			_repository = repository;
			EditButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Edit), 
				Translator.Translate("25319", "Edit Remarks"))
			{
				Command = EditCommand
			};
			
			Titlebar = new TitlebarViewModel(Translator.Translate("228", "Remarks"), true);
			Titlebar.AddRightButton(EditButton);
			
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();
			// Parameter is dereferenced without a null check here.
			_userName = Parameter.UserName;
			_mode = Parameter.Mode;
			_useTimeStamp = Parameter.UseTimeStamp;
			_fromEdit = Parameter.FromEdit;

			if (Titlebar != null && !string.IsNullOrWhiteSpace(Parameter.Title))
			{
				Titlebar.Title = Parameter.Title;
			}
			// The save button reads "Done" when opened from an edit and "Save" otherwise.
			SaveLabel = _fromEdit ? Translator.Translate("31381", "Done") : Translator.Translate("24522", "Save");

			switch (_mode)
			{
				case RemarkEditorMode.Normal:
				case RemarkEditorMode.Frozen:
					SetNormalRemarksMode(_mode == RemarkEditorMode.Frozen);
					break;
				case RemarkEditorMode.New:
					SetEditRemarksMode();
					break;
				case RemarkEditorMode.ReadOnly:
					SetReadOnlyRemarksMode();
					break;
				default:
					// Any mode not listed stops initialization with an exception.
					throw new ArgumentOutOfRangeException(nameof(_mode), _mode, null);
			}

			AddRemarksFieldHeight = new FlexBasis(48, false);
			// Assigned after the mode setup, so the full text shown is always
			// Parameter.FullRemarks.
			_originalValue = Parameter.FullRemarks;
			FullRemarksText = _originalValue;
			IsLoading = false;
		}

		private void SetNormalRemarksMode(bool isFrozen)
		{
			IsAddRemarkFieldVisible = true;
			AddedRemarksText = string.Empty;
			AddedRemarksWatermarkVisible = true;
			_isFrozen = isFrozen;
			EditButton.ControlVisible = !isFrozen;
		}

		private void SetEditRemarksMode()
		{
			// New mode skips this screen's layout and goes straight to the full editor.
			HandleEditCommand();
		}

		private void SetReadOnlyRemarksMode()
		{
			// Read-only mode hides both the add field and the edit button.
			IsAddRemarkFieldVisible = false;
			AddedRemarksText = string.Empty;
			EditButton.ControlVisible = false;
		}

		public override bool OnBackButtonPressed()
		{
			// Unchanged means the added text is empty and the full text still equals the original,
			// e.g. original "A", full "A", added "" goes straight back. Returning true marks the
			// press as handled here.
			string currentValue = FullRemarksText + AddedRemarksText;
			if (_originalValue.Equals(currentValue)) _navigationService.GoBack();
			else ShowChangedMessageOnBackButtonPress(_navigationService);
			
			return true;
		}
	}
}
