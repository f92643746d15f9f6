/*
 * Lets the user edit an opportunity's description, remarks, close date, follow-up date and amount,
 * then saves it through the opportunity repository. Parameter must be set before OnInitialized
 * runs, because InitFields copies its values into the description field and into three
 * RequestProperty objects wrapped by cell models. The remarks text is edited on a separate remark
 * editor page that calls back into RemarkDone. Save copies the edited values back into the same
 * Opportunity instance, sends the update, and only on success broadcasts "OpportunityRefresh" and
 * navigates back.
 */
using System;
using System.IO;
using System.Windows.Input;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Controls.Controls.Views;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Controls.ViewTemplates;
using CyveTix.App.Converters;
using CyveTix.App.Exceptions;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Constants;
using CyveTix.DataSources.Interfaces;
using CyveTix.Exceptions;
using CyveTix.Extensions;
using CyveTix.Synergy.Controls;
using CyveTix.Synergy.Controls.Controls;
using CyveTix.Synergy.Controls.Controls.CellModels;
using CyveTix.Synergy.Controls.Controls.DynamicEntityProperties;
using CyveTix.Synergy.DataModels;
using CyveTix.Synergy.Helpers;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.ViewModels;
using TorveDor.Account.Constants;
using TorveDor.Request.Controls.Views;
using TorveDor.Request.Controls.ViewModels;
using TorveDor.Request.Constants;
using TorveDor.Request.Controls;
using TorveDor.Request.DataModels;
using TorveDor.Request.Exceptions;
using TorveDor.Request.Helpers;
using TorveDor.Request.Interfaces;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using Calvetro.Synergy.Constants;
using Calvetro.Synergy.Models;
using Calvetro.Synergy.Repositories;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Calvetro.Synergy.ViewModels
{
    /// <summary>
    /// Implements IRemarksCallback so the remark editor page, which receives this instance, can
    /// hand the edited text back.
    /// </summary>
    public class EditOpportunityViewModel : BaseViewModel, IEditOpportunityViewModel, IRemarksCallback
    {
        private readonly IOpportunityRepository _repository;
        private readonly IRequestRepository _requestRepository;
        private readonly INavigationService _navigationService;
        private readonly IApplicationInfo _applicationInfo;

        /// <summary>
        /// Created once in the constructor and re-seeded by InitFields; HandleSaveCommand reads
        /// their Value, so they hold whatever the cell models edited.
        /// </summary>
        private RequestProperty<double?> _amountProperty;
        private RequestProperty<DateTime?> _endDateProperty;
        private RequestProperty<DateTime?> _followUpDateProperty;

        // #### START OF PROPERTIES

        /// <summary>
        /// Opportunity
        /// </summary>
        private Opportunity _parameter;

        public Opportunity Parameter
        {
            get => _parameter;
            set
            {
                // Skips the assignment and the change notification when the new value equals the
                // current one, so bindings are not refreshed needlessly.
                if (Equals(_parameter, value))
                {
                    return;
                }

                _parameter = value;
                OnPropertyChanged(nameof(Parameter));
            }
        }

        /// <summary>
        /// Titlebar
        /// </summary>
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

        /// <summary>
        /// Save Button
        /// </summary>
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

        /// <summary>
        /// Cancel Button
        /// </summary>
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

        /// <summary>
        /// Amount Cell
        /// </summary>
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

        /// <summary>
        /// End Date Cell
        /// </summary>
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

        /// <summary>
        /// Follow Up Date Cell
        /// </summary>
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
        
        /// <summary>
        /// Chevron Icon
        /// </summary>
        public Stream ChevronIcon => SvgIconLoader.GetStream(CoreIcons.ChevronRight);

        /// <summary>
        /// Description Field
        /// </summary>
        private EditableFieldViewModel _descriptionField;

        public EditableFieldViewModel DescriptionField
        {
            get => _descriptionField;
            set
            {
                if (Equals(_descriptionField, value))
                {
                    return;
                }

                _descriptionField = value;
                OnPropertyChanged(nameof(DescriptionField));
            }
        }
        
        /// <summary>
        /// Remarks
        /// </summary>
        public string RemarksCaption => Translator.Translate("228", "Remarks");
        private string _remarks;

        public string Remarks
        {
            get => _remarks;
            set
            {
                // Ordinal comparison; two nulls count as equal, so assigning null twice raises no
                // notification.
                if (string.Equals(_remarks, value, StringComparison.Ordinal))
                {
                    return;
                }

                _remarks = value;
                OnPropertyChanged(nameof(Remarks));
            }
        }

        public ICommand RemarksCommand { get; }

        private void HandleRemarksCommand()
        {
            // Opens the editor in edit mode with the current Remarks as starting text and this
            // view model as callback, so the result arrives through RemarkDone.
            var parameter = new RemarkEditorParameter(
                _applicationInfo.UserInfo.FullName,
                RemarksCaption,
                RemarkEditorMode.Edit,
                true, true,
                Remarks,
                false, false,
                this
            );
            _navigationService.NavigateTo<IRemarkEditorViewModel>(parameter);
        }
        
        /// <summary>
        /// Cancel Command
        /// </summary>
        public ICommand CancelCommand { get; }

        private void HandleCancelCommand()
        {
            Analytics.SendEvent(AnalyticsScreenName, "CancelTapped");
            _navigationService.GoBack();
        }

        /// <summary>
        /// Save Command
        /// </summary>
        public ICommand SaveCommand { get; }

        private async void HandleSaveCommand()
        {
            Analytics.SendEvent(AnalyticsScreenName, "SaveTapped");

            // Values are written into the existing Parameter object before the update is sent, and
            // the amount is narrowed from double to float, so Amount must hold a value at this
            // point.
            Parameter.Description = DescriptionField.TextValue;
            Parameter.Remarks = Remarks;
            Parameter.PlannedEndDate = _endDateProperty.Value;
            Parameter.FollowUpDate = _followUpDateProperty.Value;
            // ReSharper disable once PossibleInvalidOperationException - This is all valid
            Parameter.PlannedAmountFC = (float)_amountProperty.Value.Value;

            IsLoading = true;

            // Set by either catch branch, so the refresh message and back navigation happen only
            // when UpdateOpportunity completed without throwing.
            var failure = false;
            try
            {
                await _repository.UpdateOpportunity(Parameter);
            }
            catch (CalvetroAuthenticationException e)
            {
                failure = true;
                // Authentication failures get their own handler, separate from the general
                // exception path below.
                await Utilities.HandleAuthenticationException(e);
            }
            catch (Exception exception)
            {
                failure = true;
                await Utilities.HandleException(exception);
                // In the general error branch the loading state is cleared and the page stays
                // open, so the user can retry.
                IsLoading = false;
            }

            if (!failure)
            {
                // The sender is typed as IEditOpportunityViewModel, so only subscribers registered
                // for that sender type and the "OpportunityRefresh" message receive it.
                MessagingCenter.Instance.Send(this as IEditOpportunityViewModel, "OpportunityRefresh");
                await _navigationService.GoBack(true);
            }
        }

        #region Constructors

        /// <summary>
        /// Builds commands, buttons and the empty RequestProperty objects; none of the
        /// opportunity's values are read here, since Parameter is only used later in OnInitialized.
        /// </summary>
        public EditOpportunityViewModel(IOpportunityRepository repository, IRequestRepository requestRepository, INavigationService navigationService, IApplicationInfo applicationInfo)
        {
            _repository = repository;
            _requestRepository = requestRepository;
            _navigationService = navigationService;
            _applicationInfo = applicationInfo;

            AnalyticsScreenName = "EditOpportunityCard";

            SaveCommand = new Command(HandleSaveCommand);
            CancelCommand = new Command(HandleCancelCommand);
            RemarksCommand = new Command(HandleRemarksCommand);

            Titlebar = new TitlebarViewModel(Translator.Translate("41548", "Edit Opportunity"), true);
            // Only SaveButton is placed in the title bar, via AddRightButton further down.
            SaveButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.OK),
                Translator.Translate("24522", "Save"), false, false) { Command = SaveCommand };
            CancelButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Cancel),
                Translator.Translate("1021", "Cancel"), false, false) { Command = CancelCommand };

            IsNavigationBarVisible = false;

            // Each property gets a data type, a name and a translated caption here; its value is
            // supplied later through SetInitialValue.
            _endDateProperty = new RequestProperty<DateTime?>
            {
                DataType = DataType.DateTime,
                Name = "CloseDate",
                Caption = Translator.Translate("50914", "Close Date"),
            };
            _followUpDateProperty = new RequestProperty<DateTime?>
            {
                DataType = DataType.DateTime,
                Name = "FollowUpDate",
                Caption = Translator.Translate("13098", "Follow-Up date"),
            };
            _amountProperty = new RequestProperty<double?>
            {
                DataType = DataType.Decimal,
                Name = "Amount",
                Caption = Translator.Translate("4182", "Amount"),
            };

            Titlebar.AddRightButton(SaveButton);

            // Starts with an empty text; InitFields replaces it with the opportunity's
            // description.
            DescriptionField = new EditableFieldViewModel(EditableFieldViewModel.FieldType.Text,
                Translator.Translate("4243", "Description"), "");
        }

        #endregion

        #region Methods

        /// <summary>
        /// Base initialization runs first, then the fields are filled from Parameter; a null
        /// Parameter makes InitFields throw when it reads Description.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            InitFields(Parameter);
            IsLoading = false;
        }

        
        private void InitFields(Opportunity opportunity)
        {
            // The null-conditional skips the description if the field was never created, but the
            // remaining fields are still filled.
            DescriptionField?.UpdateTextValue(opportunity.Description);
            Remarks = opportunity.Remarks;

            // The value is seeded before wrapping, and a new DateTimeCellModel is assigned on
            // every call, which raises the cell's change notification.
            _endDateProperty.SetInitialValue(opportunity.PlannedEndDate);
            EndDateCell = new DateTimeCellModel(_endDateProperty);
            _followUpDateProperty.SetInitialValue(opportunity.FollowUpDate);
            FollowUpDateCell = new DateTimeCellModel(_followUpDateProperty);


            _amountProperty.SetInitialValue(opportunity.PlannedAmountFC);
            // A throwaway string property carries the opportunity's currency, given as both
            // arguments, and is attached as the amount's RelatedProperty before the amount cell is
            // built.
            var currency = new RequestProperty<string>();
            currency.SetInitialBrowserValue(opportunity.Currency, opportunity.Currency);
            _amountProperty.RelatedProperty = currency;
            // The locale is taken from the container at this point rather than from the
            // constructor arguments.
            var locale = IoC.Container.Resolve<ILocale>();
            AmountCell = new AmountCellModel(_amountProperty, null, null, _requestRepository, _navigationService, locale);
        }


        /// <summary>
        /// Upload notifications are ignored; only RemarkDone changes the remarks.
        /// </summary>
        public void RemarkUploaded(string result, Guid? messageId, bool isWorkflowRemark)
        {
            //Do nothing
        }

        /// <summary>
        /// Updates only the in-memory Remarks; the text reaches the opportunity when Save copies it
        /// into Parameter.
        /// </summary>
        public void RemarkDone(string result)
        {
            Remarks = result;
        }

        #endregion
    }
}
