/*
 * Drives a screen that edits an Opportunity handed in through Parameter: its description, remarks,
 * planned end date, follow-up date and planned amount. The constructor wires up the commands,
 * title bar, buttons and three RequestProperty holders. OnInitialized then copies the Parameter
 * values into those holders and wraps them in cell models the view binds to, so Parameter must be
 * set before initialization. Remarks are edited on a separate remark editor screen that reports
 * back through RemarkDone. Saving copies the edited values back into the same Parameter instance
 * and sends it to UpdateOpportunity; after that the screen broadcasts a refresh message and
 * navigates back.
 */
namespace TorveDor.Opportunity.ViewModels
{
    using CyveTix.App;
    using CyveTix.App.Constants;
    using CyveTix.App.Controls.ViewModels;
    using CyveTix.App.Helpers;
    using CyveTix.App.Interfaces;
    using CyveTix.App.ViewModels.BaseClasses;
    using CyveTix.Helpers;
    using CyveTix.Synergy.Controls.Controls.CellModels;
    using CyveTix.Synergy.DataModels;
    using CyveTix.Synergy.Interfaces;
    using TorveDor.Opportunity.Models;
    using TorveDor.Opportunity.Repositories;
    using TorveDor.Request.Controls.ViewModels;
    using TorveDor.Request.Helpers;
    using TorveDor.Request.Interfaces;
    using TorveDor.Request.Models;
    using TorveDor.Request.Repositories;
    using DryIoc;
    using System;
    using System.IO;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class EditOpportunityViewModel : BaseViewModel, IEditOpportunityViewModel, IRemarksCallback
    {
        private readonly IOpportunityRepository _repository;
        private readonly IRequestRepository _requestRepository;
        private readonly INavigationService _navigationService;
        private readonly IApplicationInfo _applicationInfo;
        /// <summary>
        /// Edited values live in these holders, not in Parameter: the cell models built in
        /// InitFields edit them, and HandleSaveCommand reads their Value back. The holders are
        /// created once in the constructor and reseeded by each InitFields call.
        /// </summary>
        private RequestProperty<double?> _amountProperty;
        private RequestProperty<DateTime?> _endDateProperty;
        private RequestProperty<DateTime?> _followUpDateProperty;
        private Opportunity _opportunity;
        private TitlebarViewModel _titlebarVM;
        private IconLabelButtonViewModel _okButton;
        private IconLabelButtonViewModel _cancelButton;
        private AmountCellModel _amountCell;
        private DateTimeCellModel _endDateCell;
        private DateTimeCellModel _followUpDateCell;
        private EditableFieldViewModel _descriptionField;
        private string _remarks;

        /// <summary>
        /// The opportunity being edited. InitFields dereferences it, so it must be non-null before
        /// OnInitialized runs, and HandleSaveCommand writes into this same instance.
        /// </summary>
        public Opportunity Parameter
        {
            get => _opportunity;
            set
            {
                // The Opportunity model does not override Equals, so this compares references:
                // reassigning the same instance raises no change notification, while an
                // equal-looking copy does.
                if (Equals(_opportunity, value))
                {
                    return;
                }

                _opportunity = value;
                OnPropertyChanged();
            }
        }

        public TitlebarViewModel Titlebar
        {
            get => _titlebarVM;
            set
            {
                if (Equals(_titlebarVM, value))
                {
                    return;
                }

                _titlebarVM = value;
                OnPropertyChanged();
            }
        }
        public IconLabelButtonViewModel SaveButton
        {
            get => _okButton;
            set
            {
                if (Equals(_okButton, value))
                {
                    return;
                }

                _okButton = value;
                OnPropertyChanged();
            }
        }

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
                OnPropertyChanged();
            }
        }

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
                OnPropertyChanged();
            }
        }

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
                OnPropertyChanged();
            }
        }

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
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each read calls SvgIconLoader.GetStream again rather than caching a stream.
        /// </summary>
        public Stream ChevronIcon => SvgIconLoader.GetStream(CoreIcons.ChevronRight);

        public EditableFieldViewModel DescriptionField
        {
            get => _descriptionField;
            set
            {
                if (Equals(_descriptionField, value))
                    return;

                _descriptionField = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Serves both as the on-screen label and as the caption handed to the remark editor.
        /// </summary>
        public string RemarksCaption => Translator.Translate("228", "Remarks");

        public string Remarks
        {
            get => _remarks;
            set
            {
                // Ordinal comparison, so only an exact text change, including a change of case,
                // raises a notification; two nulls compare equal.
                if (string.Equals(_remarks, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _remarks = value;
                OnPropertyChanged();
            }
        }
        public ICommand RemarksCommand { get; }

        private void HandleRemarksCommand()
        {
            // The last argument passes this view model as the IRemarksCallback, so the editor's
            // result comes back through RemarkDone rather than as a return value.
            RemarkEditorParameter parameters = new RemarkEditorParameter(_applicationInfo.UserInfo.FullName,
                RemarksCaption, RemarkEditorMode.Active, true, true, Remarks, false, false, this);
            _navigationService.NavigateTo<IRemarkEditorViewModel>(parameters);
        }

        public ICommand CancelCommand { get; }

        private void HandleCancelCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "CancelTapped");
            _navigationService.GoBack();
        }

        public ICommand SaveCommand { get; }

        /// <summary>
        /// Declared async void because Command wraps an Action, so exceptions from the awaited
        /// update are caught below. The model is filled in before the call, so a failed save leaves
        /// the edits in Parameter even though the server never stored them.
        /// </summary>
        private async void HandleSaveCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "SaveTapped");
            Parameter.Description = DescriptionField.TextValue;
            Parameter.Remarks = Remarks;
            Parameter.PlannedEndDate = _endDateProperty.Value;
            Parameter.FollowUpDate = _followUpDateProperty.Value;
            // The amount holder is double?, and the explicit cast narrows it to the model's float
            // field.
            Parameter.PlannedAmountFC = (float)_amountProperty.Value;

            // Shows the loading state for the duration of the server call; the success path leaves
            // the page instead of clearing it.
            IsLoading = true;

            var failure = false;
            try
            {
                await _repository.UpdateOpportunity(Parameter);
            }
            catch (Core.Exceptions.CalvetroAuthenticationException e)
            {
                await Utilities.HandleAuthenticationException(e);
            }
            catch (System.Exception ex)
            {
                // Marks the failure so that the refresh message and the navigation below are
                // skipped; the loading state is cleared here because the page stays open.
                failure = true;
                await Utilities.HandleException(ex);
                IsLoading = false;
            }

            // The refresh message below reaches only subscribers registered for sender type
            // IEditOpportunityViewModel with the exact string OpportunityRefresh.
            if (failure)
            {
                return;
            }

            // Request was successful
            MessagingCenter.Instance.Send<IEditOpportunityViewModel>(this, "OpportunityRefresh");
            await _navigationService.GoBack(true);
        }

        /// <summary>
        /// Dependencies arrive through the constructor. The AnalyticsScreenName set here tags each
        /// SendEvent call in the cancel and save handlers.
        /// </summary>
        public EditOpportunityViewModel(IOpportunityRepository repository, IRequestRepository requestRepository,
            INavigationService navigationService, IApplicationInfo applicationInfo)
        {
            _repository = repository;
            _requestRepository = requestRepository;
            _navigationService = navigationService;
            _applicationInfo = applicationInfo;
            AnalyticsScreenName = "EditOpportunityCard";

            // The commands are created before the buttons because the button initializers copy
            // them into Command; if they were built afterwards, the buttons would hold null.
            SaveCommand = new Command(HandleSaveCommand);
            CancelCommand = new Command(HandleCancelCommand);
            RemarksCommand = new Command(HandleRemarksCommand);

            Titlebar = new TitlebarViewModel(Translator.Translate("41548", "Edit Opportunity"), true, false);
            SaveButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.OK), Translator.Translate("24522", "Save")) { Command = SaveCommand };
            CancelButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Cancel), Translator.Translate("1021", "Cancel")) { Command = CancelCommand };
            IsNavigationBarVisible = false;

            // Only the data type, name and caption are set here; values arrive later in InitFields
            // through SetInitialValue.
            _endDateProperty = new RequestProperty<DateTime?>
            {
                DataType = DataType.DateTime,
                Name = "CloseDate",
                Caption = Translator.Translate("50914", "Close Date")
            };
            _followUpDateProperty = new RequestProperty<DateTime?>
            {
                DataType = DataType.DateTime,
                Name = "FollowUpDate",
                Caption = Translator.Translate("13098", "Follow-Up date")
            };
            _amountProperty = new RequestProperty<double?>
            {
                DataType = DataType.Int32,

                Name = "Amount",
                Caption = Translator.Translate("4182", "Amount")
            };
            // Only Save goes into the title bar; CancelButton is exposed as a property for the
            // view to place.
            Titlebar.AddRightButton(SaveButton);

            // Created with empty text because Parameter is not available yet in the constructor;
            // InitFields fills it through UpdateTextValue.
            DescriptionField = new EditableFieldViewModel(EditableFieldViewModel.FieldType.Input,
                Translator.Translate("4243", "Description"), string.Empty, true);
        }

        /// <summary>
        /// Runs after Parameter has been assigned, and clears the loading state only once every
        /// cell exists.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            InitFields(Parameter);
            IsLoading = false;
        }

        private void InitFields(Opportunity opportunity)
        {
            // Description edits go through DescriptionField, whose TextValue HandleSaveCommand
            // reads back.
            DescriptionField?.UpdateTextValue(opportunity.Description);
            Remarks = opportunity.Remarks;
            _endDateProperty.SetInitialValue(opportunity.PlannedEndDate);
            // A new cell is built on each InitFields call, and the property setter raises a change
            // so the view rebinds.
            EndDateCell = new DateTimeCellModel(_endDateProperty);

            _followUpDateProperty.SetInitialValue(opportunity.FollowUpDate);
            FollowUpDateCell = new DateTimeCellModel(_followUpDateProperty);

            // The model's float widens implicitly into the holder's double?.
            _amountProperty.SetInitialValue(opportunity.PlannedAmountFC);
            // A separate currency holder receives the opportunity's currency string as both of its
            // initial arguments. It is attached as the amount's RelatedProperty, so the amount
            // cell receives the currency together with the amount.
            RequestProperty<string> currencyProperty = new RequestProperty<string>();
            currencyProperty.SetInitialBrowserValue(opportunity.Currency, opportunity.Currency);
            _amountProperty.RelatedProperty = currencyProperty;
            // ILocale is resolved from the global container at this point instead of being
            // injected through the constructor.
            var locale = IoC.Container.Resolve<ILocale>();
            AmountCell = new AmountCellModel(_amountProperty, null, null, _requestRepository, _navigationService, locale);
        }

        public void RemarkUploaded(string result, System.Guid? messageId, bool isWorkflowRemark)
        {
        }

        public void RemarkDone(string result)
        {
            // Called back by the remark editor with the edited text; the Remarks setter skips
            // notification when the text is unchanged.
            Remarks = result;
        }
    }
}
