/*
 * Backs a full-screen remark editor. A RemarkEditorParameter assigned to Parameter supplies the
 * user name, title, starting text and flags, and OnInitialized copies them into fields and bound
 * properties, so Parameter must be set before initialization. The titlebar carries a timestamp
 * button, which appends a bracketed name-and-time line to the text, and a save button. Saving
 * either uploads the text through the request repository and reports the returned action id to the
 * callback, or hands the text straight to the callback, then navigates back. The back button
 * compares the text with the value loaded at initialization and shows the changed-message prompt
 * only when they differ.
 */
using System;
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using TorveDor.Request.Helpers;
using TorveDor.Request.Repositories;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;

namespace TorveDor.Request.Controls.ViewModels
{

    public class FullRemarkEditorViewModel : BaseViewModel, IFullRemarkEditorViewModel
    {
        #region Fields
        private readonly IRequestRepository _repository;
        private readonly INavigationService _navigationService;
        private IconLabelButtonViewModel _saveButton;
        private TitlebarViewModel _titlebar;
        private string _fullRemarksText;
        private bool _isTimeStampCommandVisible;
        private RemarkEditorParameter _parameter;
        #endregion

        public FullRemarkEditorViewModel(IRequestRepository repository, INavigationService navigationService)
        {
            _repository = repository;
            _navigationService = navigationService;

            AnalyticsScreenName = "FullRemarkEditor";

            SaveCommand = new Command(HandleSaveCommand);
            TimeStampCommand = new Command(HandleTimeStampCommand);

            // The save button starts labelled Done; OnInitialized relabels it to Save unless the
            // editor was opened from an edit.
            SaveButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.OK), Translator.Translate("31381", "Done"), false, true)
            {
                Command = SaveCommand
            };

            Titlebar = new TitlebarViewModel(Translator.Translate("228", "Remarks"), true, false);
            // Right-hand buttons are added in this order: timestamp first, then save.
            Titlebar.AddRightButton(SvgIconLoader.GetStream(CoreIcons.StopWatch), Translator.Translate("361", "Timestamp"), TimeStampCommand);
            Titlebar.AddRightButton(SaveButton);
        }

        public IconLabelButtonViewModel SaveButton
        {
            get => _saveButton;
            set
            {
                if (Equals(_saveButton, value)) return;
                _saveButton = value;
                RaisePropertyChanged(() => SaveButton);
            }
        }

        public TitlebarViewModel Titlebar
        {
            get => _titlebar;
            set
            {
                if (Equals(_titlebar, value)) return;
                _titlebar = value;
                RaisePropertyChanged(() => Titlebar);
            }
        }

        public string FullRemarksText
        {
            get => _fullRemarksText;
            set
            {
                // Ordinal comparison means a change in letter case alone still counts as an edit
                // and raises a notification.
                if (string.Equals(_fullRemarksText, value, StringComparison.Ordinal)) return;
                _fullRemarksText = value;
                RaisePropertyChanged(() => FullRemarksText);
            }
        }

        public bool IsTimeStampCommandVisible
        {
            get => _isTimeStampCommandVisible;
            set
            {
                if (_isTimeStampCommandVisible == value) return;
                _isTimeStampCommandVisible = value;
                RaisePropertyChanged(() => IsTimeStampCommandVisible);
            }
        }

        public RemarkEditorParameter Parameter
        {
            get => _parameter;
            set
            {
                if (Equals(_parameter, value)) return;
                _parameter = value;
                RaisePropertyChanged(() => Parameter);
            }
        }

        /// <summary>
        /// Text loaded in OnInitialized; OnBackButtonPressed compares against it to decide whether
        /// there are unsaved changes.
        /// </summary>
        private string _originalValue;

        #region Commands

        public System.Windows.Input.ICommand SaveCommand { get; }

        async void HandleSaveCommand()
        {
            AnalyticsCore.SendEvent("RemarksEditor", "SaveTapped");
            IsLoading = true;
            // Captures the text once, so the uploaded value and the value passed to the callback
            // are the same even if the bound text changes during the await.
            var remarksToSave = FullRemarksText;

            // Request remarks are uploaded and wait for an action id; otherwise the text is only
            // returned to the caller through RemarkDone.
            if (Parameter.ForRequest)
            {
                try
                {
                    var actionId = await _repository.UploadRemarks(remarksToSave);
                    Parameter?.Callback?.RemarkUploaded(remarksToSave, actionId, Parameter.IsWorkflowRemarks);

                    // Navigation happens only after a successful upload and callback, so on
                    // failure the user stays in the editor with the text intact.
                    await _navigationService.GoBack();
                }
                catch (CalvetroAuthenticationException ex)
                {
                    await Utilities.HandleAuthenticationException(ex);
                }
                catch (Exception ex)
                {
                    await Utilities.HandleException(ex);
                }

                // Reached after success and after either catch block, so loading is cleared on
                // both paths.
                IsLoading = false;
            }
            else
            {
                Parameter?.Callback?.RemarkDone(remarksToSave);
                await _navigationService.GoBack();
            }
        }

        public System.Windows.Input.ICommand TimeStampCommand { get; }

        void HandleTimeStampCommand()
        {
            AnalyticsCore.SendEvent("RemarksEditor", "TimestampTapped");
            // Adds a line break before the stamp only when text already exists: empty text becomes
            // "[name time]" plus a newline, while "abc" becomes "abc", newline, "[name time]",
            // newline.
            var spacing = string.IsNullOrWhiteSpace(FullRemarksText) ? string.Empty : Environment.NewLine;
            var timeStamp = spacing + GenerateTimeStamp(_userName) + Environment.NewLine;
            FullRemarksText += timeStamp;
        }
        #endregion

        #region Private Fields

        string _userName;
        RemarkEditorMode _mode;
        bool _useTimeStamp;
        #endregion

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Parameter must already be assigned here; its values are copied into fields so the
            // timestamp handler uses the user name given when the editor opened.
            _mode = Parameter.Mode;
            _useTimeStamp = Parameter.UseTimeStamp;
            _userName = Parameter.UserName;
            SaveButton.Label = Parameter.FromEdit
                ? Translator.Translate("31381", "Done")
                : Translator.Translate("24522", "Save");
            if (Titlebar != null)
            {
                Titlebar.Title = Parameter.Title;
            }
            IsTimeStampCommandVisible = _useTimeStamp;
            // The shown text and the baseline for change detection both start from the passed-in
            // remarks.
            FullRemarksText = _originalValue = Parameter.FullRemarks;
            IsLoading = false;
        }

        /// <summary>
        /// Formats the current local time through DateHelper and wraps it with the name in square
        /// brackets, so the result looks like "[name time]".
        /// </summary>
        public static string GenerateTimeStamp(string fullName)
        {
            var timestamp = DateHelper.DateTimeFromDate(DateTime.Now, true);
            return $"[{fullName} {timestamp}]";
        }

        public override bool OnBackButtonPressed()
        {
            // A null baseline matches only null text, so editing an initially null value to an
            // empty string still counts as a change.
            if (string.Equals(_originalValue, FullRemarksText))
            {
                _navigationService.GoBack();
            }
            else
            {
                ShowChangedMessageOnBackButtonPress(_navigationService);
            }

            // Returns true on both branches, so this method decides the navigation and the
            // platform does not perform its own back step.
            return true;
        }
    }
}
