/*
 * Backs an editable remarks page for an account card. SetData loads the stored remarks text and
 * records it as the baseline. The Remarks setter reveals a save button once the edited text
 * differs from that baseline and editing is allowed. Both save buttons run the same handler, which
 * uploads the text through the account repository and swaps in the returned account. On phones a
 * successful save navigates back; on other devices the page stays open, the baseline moves to the
 * saved text and the large save button hides.
 */
using System;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using TorveDor.Account.Accounts;
using TorveDor.Account.Repositories;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Synergy.DataModels;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace TorveDor.Account.ViewModels
{
    public class AccountCardRemarksViewModel : BaseAccountCardViewModel, IAccountCardRemarksViewModel
    {
        private string _remarks;
        /// <summary>
        /// Baseline from the last load or the last successful non-phone save; the Remarks setter
        /// compares against it to decide whether there are unsaved changes.
        /// </summary>
        private string _originalRemarks;
        private readonly IAccountRepository _repository;
        private bool _smallSaveButtonVisible;
        private bool _largeSaveButtonVisible;
        public IconLabelButtonViewModel SaveButton { get; }
        public string Placeholder => Translator.Translate("37345", "Add Remarks");
        public RoundButtonViewModel BigSaveButton { get; }

        public string Remarks
        {
            get { return _remarks; }
            set
            {
                // Ordinal comparison, so a change in case alone still raises PropertyChanged, even
                // though the baseline check below ignores case.
                if (string.Equals(_remarks, value, StringComparison.Ordinal))
                    return;
                _remarks = value;
                OnPropertyChanged();
                // A save button appears only when both strings are non-null, the text differs from
                // the baseline ignoring case (so "Call back" to "call back" shows nothing), and
                // IsEditAllowed holds; this setter only ever turns the buttons on.
                if (_originalRemarks != null && Remarks != null && !_originalRemarks.Equals(_remarks, StringComparison.OrdinalIgnoreCase) && IsEditAllowed)
                {
                    if (Device.Idiom == TargetIdiom.Phone)
                        SmallSaveButtonVisible = true;
                    else
                        LargeSaveButtonVisible = true;
                }
            }
        }

        public bool SmallSaveButtonVisible
        {
            get { return _smallSaveButtonVisible; }
            set
            {
                if (_smallSaveButtonVisible == value)
                    return;
                _smallSaveButtonVisible = value;
                OnPropertyChanged();
            }
        }
        public bool LargeSaveButtonVisible
        {
            get { return _largeSaveButtonVisible; }
            set
            {
                if (_largeSaveButtonVisible == value)
                    return;
                _largeSaveButtonVisible = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Each read builds a new Command; the constructor reads it once per button, so each button
        /// holds its own instance over the same handler.
        /// </summary>
        public ICommand SaveCommand => new Command(() => HandleSaveCommand());

        private async void HandleSaveCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "SaveTapped");
            try
            {
                // A null result keeps the current Parameter.Account.
                var result = await _repository.UploadRemarks(Parameter.Account.Id, Remarks, new AccountProperty<Guid?>() { DataType = DataType.Guid, Name = "MessageIDRemarks" });
                if (result != null)
                    Parameter.Account = result;
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
                return;
            }

            // Runs only when the upload succeeded; after a failure the page stays open with the
            // text and its save button, so the user can try again.
            if (Device.Idiom == TargetIdiom.Phone)
                await _navigationService.GoBack();
            else
            {
                // Moving the baseline here means further edits are compared against the saved
                // text, not the text first loaded.
                _originalRemarks = Remarks;
                LargeSaveButtonVisible = false;
            }
        }

        public AccountCardRemarksViewModel(INavigationService navigationService, IAccountRepository accountRepository)
            : base(navigationService)
        {
            AnalyticsScreenName = "Remarks";
            _repository = accountRepository;
            Titlebar?.SetTitle(Translator.Translate("228", "Remarks"));
            SaveButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.OK), Translator.Translate("24522", "Save")) { Command = SaveCommand };
            BigSaveButton = new RoundButtonViewModel(SvgIconLoader.GetStream(CoreIcons.OK)) { Command = SaveCommand };
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            SetData();
            IsLoading = false;
        }

        protected override void RefreshData() { SetData(); }

        private void SetData()
        {
            // Passes "--" as the default value; the assignment runs the Remarks setter before the
            // baseline on the next line is updated.
            Remarks = this.GetFieldValue<string>("Remarks", "--");
            _originalRemarks = Remarks;
        }
    }
}
