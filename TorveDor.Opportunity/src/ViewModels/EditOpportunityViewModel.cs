/*
 * Drives a screen that edits an opportunity passed in as Parameter: its description, remarks,
 * planned end date, follow-up date and planned amount in its currency. The constructor creates the
 * commands, title bar, buttons and three typed RequestProperty holders. OnInitialized copies
 * Parameter into plain properties and those holders, then builds the date and amount cell models
 * around them, so Parameter must be set first. Remarks open a separate editor that hands its text
 * back through RemarkDone. Saving copies everything back into Parameter and calls
 * UpdateOpportunity; it broadcasts OpportunityRefresh and navigates back only when neither
 * exception path ran.
 */
using DryIoc;
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.Synergy.DataModels;
using CyveTix.Synergy.Interfaces;
using TorveDor.Opportunity.Constants;
using TorveDor.Opportunity.Models;
using TorveDor.Opportunity.Repositories;
using CyveTix.Synergy.Controls.Controls.CellModels;
using TorveDor.Request.Controls.ViewModels;
using TorveDor.Request.Helpers;
using TorveDor.Request.Interfaces;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using System;
using System.IO;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorveDor.Opportunity.ViewModels
{
    /// <summary>
    /// Implements IRemarksCallback so it can pass itself to the remark editor as the receiver of
    /// the edited text.
    /// </summary>
    public class EditOpportunityViewModel : CyveTix.App.ViewModels.BaseClasses.BaseViewModel, IEditOpportunityViewModel, IRemarksCallback
    {
        private readonly IOpportunityRepository _repository;
        private readonly INavigationService _navigationService;
        private readonly IApplicationInfo _applicationInfo;

        private Models.Opportunity _opportunity;

        /// <summary>
        /// Holders for the values the cells edit: HandleSaveCommand reads their Value, and
        /// InitFields seeds them each time it runs.
        /// </summary>
        private RequestProperty<double?> _amountProperty;
        private RequestProperty<DateTime?> _endDateProperty;
        private RequestProperty<DateTime?> _followUpDateProperty;

        /// <summary>
        /// Must be non-null before OnInitialized, since InitFields reads its fields directly.
        /// </summary>
        public Models.Opportunity Parameter
        {
            get => _opportunity;
            set
            {
                // Models.Opportunity does not override Equals, so this is a reference check:
                // reassigning the same object raises no notification.
                if (Equals(_opportunity, value))
                {
                    return;
                }
                _opportunity = value;
                OnPropertyChanged(nameof(Parameter));
            }
        }

        private TitlebarViewModel _titlebar;
        public TitlebarViewModel Titlebar
        {
            get => _titlebar;
            set
            {
                if (Equals(_titlebar, value))
                {
                    return;
                }
                _titlebar = value;
                OnPropertyChanged(nameof(Titlebar));
            }
        }

        private IconLabelButtonViewModel _saveButton;
        public IconLabelButtonViewModel SaveButton
        {
            get => _saveButton;
            set
            {
                if (Equals(_saveButton, value))
                {
                    return;
                }
                _saveButton = value;
                OnPropertyChanged(nameof(SaveButton));
            }
        }

        private IconLabelButtonViewModel _cancelButton;
        public IconLabelButtonViewModel CancelButton
        {
            get => _cancelButton;
            set
            {
                if (Equals(_cancelButton, value))
                {
                    return;
                }
                _cancelButton = value;
                OnPropertyChanged(nameof(CancelButton));
            }
        }

        private string _description;
        /// <summary>
        /// Holds the edited description; InitFields seeds it from Parameter, and HandleSaveCommand
        /// copies it back.
        /// </summary>
        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal))
                {
                    return;
                }
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        private AmountCellModel _amountCell;
        public AmountCellModel AmountCell
        {
            get => _amountCell;
            set
            {
                if (Equals(_amountCell, value))
                {
                    return;
                }
                _amountCell = value;
                OnPropertyChanged(nameof(AmountCell));
            }
        }

        private DateTimeCellModel _endDateCell;
        public DateTimeCellModel EndDateCell
        {
            get => _endDateCell;
            set
            {
                if (Equals(_endDateCell, value))
                {
                    return;
                }
                _endDateCell = value;
                OnPropertyChanged(nameof(EndDateCell));
            }
        }

        private DateTimeCellModel _followUpDateCell;
        public DateTimeCellModel FollowUpDateCell
        {
            get => _followUpDateCell;
            set
            {
                if (Equals(_followUpDateCell, value))
                {
                    return;
                }
                _followUpDateCell = value;
                OnPropertyChanged(nameof(FollowUpDateCell));
            }
        }

        public string RemarksCaption => Translator.Translate("228", "Remarks");

        public string DescriptionCaption => Translator.Translate("4243", "Description");

        private string _remarks;
        public string Remarks
        {
            get => _remarks;
            set
            {
                // Ordinal comparison, so a case-only change still notifies, and two nulls count as
                // equal.
                if (string.Equals(_remarks, value, StringComparison.Ordinal))
                {
                    return;
                }
                _remarks = value;
                OnPropertyChanged(nameof(Remarks));
            }
        }

        /// <summary>
        /// GetType() is passed along with the icon key, and a new stream is loaded on each read.
        /// </summary>
        public Stream CommentIcon => SvgIconLoader.GetStream(GetType(), OpportunityIcons.Remark);
        public ICommand RemarksCommand { get; }

        private void HandleRemarksCommand()
        {
            // Passing this as the final argument makes this view model the callback: the editor
            // returns its text through RemarkDone, which writes Remarks.
            var parameter = new RemarkEditorParameter(_applicationInfo.UserInfo.FullName, RemarksCaption, RemarkEditorMode.Normal, true, true, Remarks, false, false, this);
            _navigationService.NavigateTo<IRemarkEditorViewModel>(parameter, null, true);
        }

        public ICommand CancelCommand { get; }

        private void HandleCancelCommand()
        {
            Analytics.SendEvent(AnalyticsScreenName, "CancelTapped");
            _navigationService.GoBack();
        }

        public ICommand SaveCommand { get; }

        /// <summary>
        /// Declared async void because Command wraps an Action, so every exception from the awaited
        /// work must be caught here. Both catch blocks set failure, so the success steps are
        /// skipped.
        /// </summary>
        private async void HandleSaveCommand()
        {
            Analytics.SendEvent(AnalyticsScreenName, "SaveTapped");

            // The edited values are written into the same Models.Opportunity instance that was passed in,
            // before the server call. If the update fails, that object still holds the unsaved
            // edits.
            Parameter.Description = Description;
            Parameter.Remarks = Remarks;
            Parameter.PlannedEndDate = _endDateProperty.Value;
            Parameter.FollowUpDate = _followUpDateProperty.Value;

            // The loading state covers the server call; the general error path clears it, and the
            // success path leaves the page.
            IsLoading = true;

            var failure = false;
            try
            {
                // The amount cell edits a nullable double, but the model field is a float: the
                // cast truncates precision, and a cleared amount (null) makes the explicit
                // conversion throw, which the error path below answers before any save.
                Parameter.PlannedAmountFC = (float)_amountProperty.Value;
                await _repository.UpdateOpportunity(Parameter);
            }
            catch (CyveTix.Exceptions.CalvetroAuthenticationException ex)
            {
                // Authentication failures count as failures too, so the page neither broadcasts a
                // refresh nor navigates back.
                failure = true;
                await Utilities.HandleAuthenticationException(ex);
            }
            catch (Exception ex)
            {
                failure = true;
                // Only the exception's message is shown to the user.
                await Utilities.ShowErrorMessage(ex.Message);
                IsLoading = false;
            }

            // Reached only after UpdateOpportunity completed. The refresh message reaches
            // subscribers registered for sender type IEditOpportunityViewModel with the exact
            // string OpportunityRefresh, and it is sent before navigating back.
            if (!failure)
            {
                MessagingCenter.Instance.Send<IEditOpportunityViewModel>(this, "OpportunityRefresh");
                await _navigationService.GoBack(true);
            }
        }

        /// <summary>
        /// Takes three dependencies. The AnalyticsScreenName set here tags the SendEvent calls in
        /// the save and cancel handlers.
        /// </summary>
        public EditOpportunityViewModel(IOpportunityRepository repository, INavigationService navigationService, IApplicationInfo applicationInfo)
        {
            _repository = repository;
            _navigationService = navigationService;
            _applicationInfo = applicationInfo;
            AnalyticsScreenName = "EditOpportunityCard";

            // The commands must exist before the buttons, whose initializers copy them into
            // Command; in the reverse order the buttons would hold null commands.
            SaveCommand = new Command(HandleSaveCommand);
            CancelCommand = new Command(HandleCancelCommand);
            RemarksCommand = new Command(HandleRemarksCommand);

            Titlebar = new TitlebarViewModel(Translator.Translate("41548", "Edit Opportunity"), "");

            SaveButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.OK), Translator.Translate("24522", "Save"), false, true, false, false, false)
            {
                Command = SaveCommand
            };
            CancelButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Cancel), Translator.Translate("1021", "Cancel"), false, false, false, false, false)
            {
                Command = CancelCommand
            };

            IsNavigationBarVisible = false;

            // Each holder is built as a local, configured through the IRequestProperty interface,
            // then stored in its field. Values are seeded only later in InitFields through
            // SetInitialValue.
            var endDateProperty = new RequestProperty<DateTime?>();
            ((IRequestProperty)endDateProperty).DataType = DataType.Date;
            ((IRequestProperty)endDateProperty).Name = "CloseDate";
            ((IRequestProperty)endDateProperty).Caption = Translator.Translate("50914", "Close Date");
            _endDateProperty = endDateProperty;

            var followUpDateProperty = new RequestProperty<DateTime?>();
            ((IRequestProperty)followUpDateProperty).DataType = DataType.Date;
            ((IRequestProperty)followUpDateProperty).Name = "FollowUpDate";
            ((IRequestProperty)followUpDateProperty).Caption = Translator.Translate("13098", "Follow-Up date");
            _followUpDateProperty = followUpDateProperty;

            // The amount holder is typed double? with DataType.Double, while both date holders use
            // DataType.Date.
            var amountProperty = new RequestProperty<double?>();
            ((IRequestProperty)amountProperty).DataType = DataType.Double;
            ((IRequestProperty)amountProperty).Name = "Amount";
            ((IRequestProperty)amountProperty).Caption = Translator.Translate("4182", "Amount");
            _amountProperty = amountProperty;
        }

        /// <summary>
        /// Called after Parameter is assigned; clearing the loading state comes last, so it drops
        /// only once every cell is built.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            InitFields(Parameter);
            IsLoading = false;
        }

        private void InitFields(Models.Opportunity opportunity)
        {
            // Each call reseeds the holders and builds fresh cell models, and each cell setter
            // notifies so the view rebinds.
            Description = opportunity.Description;
            Remarks = opportunity.Remarks;

            _endDateProperty.SetInitialValue(opportunity.PlannedEndDate);
            EndDateCell = new DateTimeCellModel(_endDateProperty);

            _followUpDateProperty.SetInitialValue(opportunity.FollowUpDate);
            FollowUpDateCell = new DateTimeCellModel(_followUpDateProperty);

            // The model's float widens implicitly into the double? holder.
            _amountProperty.SetInitialValue(opportunity.PlannedAmountFC);
            // The currency string goes in as both initial arguments of a separate holder. That
            // holder is attached as the amount's RelatedProperty, so the amount cell receives
            // amount and currency together.
            var currencyProperty = new RequestProperty<string>();
            ((IRequestProperty)currencyProperty).SetInitialBrowserValue(opportunity.Currency, opportunity.Currency);
            ((IRequestProperty)_amountProperty).RelatedProperty = currencyProperty;
            // ILocale comes from the global container at this point rather than through the
            // constructor.
            var locale = IoC.Container.Resolve<ILocale>();
            AmountCell = new AmountCellModel(_amountProperty, null, null, null, _navigationService, locale);
        }

        public void RemarkUploaded(string result, Guid? messageId, bool isWorkflowRemark)
        {
        }

        public void RemarkDone(string result)
        {
            // Invoked by the remark editor with the final text; the Remarks setter ignores an
            // unchanged value.
            Remarks = result;
        }
    }

    public struct OpportunityParameter
    {
        public bool IsHistory { get; set; }
    }
}
