/*
 * Drives a screen that adds hours against one capacity planning item. The navigation parameter
 * supplies the planning item, which is shown as a header. OnPrepareProperties picks the start
 * date, end date, duration, description and reference properties out of the request's property
 * list and keeps them in fields. The duration picker flyout writes its result into the kept
 * duration property. On save, the start date is checked against the planning item's range and the
 * duration must be positive; then the request is submitted, new attachments are linked, Realize
 * runs with the date and duration properties, and a "CapacityAdded" message is sent before
 * navigating back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Controls.CellModels;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Synergy.Controls.Controls.CellModels;
using CyveTix.Synergy.Controls.CellModels;
using CyveTix.Synergy.DataModels;
using CyveTix.Synergy.Interfaces;
using TorveDor.Request.Controls;
using TorveDor.Request.Controls.Cells.CellModels;
using TorveDor.Request.Controls.ViewModels;
using TorveDor.Request.HourEntry.Controls.CellModels;
using TorveDor.Request.HourEntry.Controls.ViewModels;
using TorveDor.Request.HourEntry.Helpers;
using TorveDor.Request.HourEntry.Models;
using TorveDor.Request.HourEntry.Repositories;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using TorveDor.Request.ViewModels;
using Calvetro.Plugin.MediaHandler.Enum;
using Xamarin.Forms;

namespace TorveDor.Request.HourEntry.ViewModels
{
    public class AddCapacityViewModel : BaseRequestViewModel, IAddCapacityViewModel
    {
        /// <summary>
        /// Used only for the final Realize call; submitting the request and linking attachments go
        /// through the base class's request repository.
        /// </summary>
        private readonly IHourEntryRepository _repository;

        /// <summary>
        /// Reset to 0 whenever properties are prepared, and set only by the duration picker
        /// afterwards, so a save without picking a duration fails the greater-than-0 check.
        /// </summary>
        private RequestProperty<double?> _durationProperty;

        private RequestProperty<DateTime?> _startDateProperty;

        /// <summary>
        /// Captured from the GuidFreeField3 property during preparation and not read anywhere else
        /// in this class.
        /// </summary>
        private RequestProperty<Guid?> _capacityReferenceProperty;
        /// <summary>
        /// Raised for 500 ms after a duration tap, so a second tap within that window does not open
        /// a second picker.
        /// </summary>
        private bool _doubleTapPreventer = false;
        /// <summary>
        /// Never shown to the user; on save it takes the start date's value, so the entry starts
        /// and ends on the same date.
        /// </summary>
        private RequestProperty<DateTime?> _endDateProperty;
        /// <summary>
        /// Comes from the navigation parameter; its StartDate and EndDate bound the start date
        /// allowed on save.
        /// </summary>
        private CapacityPlanningListItem _planningData;
        private CapacityPlanningCellModel _capacityHeader;
        private IconLabelButtonViewModel cancelButton;

        public CapacityPlanningListItem PlanningData
        {
            get => _planningData;
            set
            {
                if (Equals(_planningData, value))
                    return;
                _planningData = value;
                OnPropertyChanged();
            }
        }

        public CapacityPlanningCellModel CapacityHeader
        {
            get => _capacityHeader;
            set
            {
                if (Equals(_capacityHeader, value))
                    return;
                _capacityHeader = value;
                OnPropertyChanged();
            }
        }

        public IconLabelButtonViewModel CancelButton { get => cancelButton; private set => SetValue(ref cancelButton, value); }
        public IconLabelButtonViewModel SaveButton { get; }

        /// <summary>
        /// Expression-bodied, so every read calls SvgIconLoader.GetStream again.
        /// </summary>
        public Stream DurationIcon => SvgIconLoader.GetStream(CoreIcons.StopWatch);

        public string DurationLabel => Translator.Translate("5910", "Duration");

        private ICommand cancelCommand;
        private ICommand saveCommand;
        private ICommand setDurationCommand;
        private DateTimeCellModel startDateField;
        private string duration;
        private TextCellModel descriptionField;

        public ICommand CancelCommand
        {
            get { return cancelCommand; }
            set
            {
                if (Equals(cancelCommand, value)) return;
                cancelCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand SaveCommand
        {
            get { return saveCommand; }
            set
            {
                if (Equals(saveCommand, value)) return;
                saveCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand SetDurationCommand
        {
            get { return setDurationCommand; }
            set
            {
                if (Equals(setDurationCommand, value)) return;
                setDurationCommand = value;
                OnPropertyChanged();
            }
        }

        public DateTimeCellModel StartDateField
        {
            get { return startDateField; }
            private set
            {
                if (Equals(startDateField, value))
                    return;
                startDateField = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Formatted from the duration property by PSAHelpers.DurationStringFromQuantity, with an
        /// empty string when that returns null; the ordinal compare raises a change only when the
        /// text actually differs.
        /// </summary>
        public string Duration
        {
            get { return duration; }
            private set
            {
                if (string.Equals(duration, value, StringComparison.Ordinal))
                    return;
                duration = value;
                OnPropertyChanged();
            }
        }

        public TextCellModel DescriptionField
        {
            get { return descriptionField; }
            private set
            {
                if (Equals(descriptionField, value))
                    return;
                descriptionField = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// The commands are created before the buttons because each button copies the command
        /// reference when it is built; swapping the order would leave both buttons with a null
        /// Command.
        /// </summary>
        public AddCapacityViewModel(IApplicationInfo applicationInfo, INavigationService navigationService, IMediaHandler mediaHandler, IHourEntryRepository repository, IRequestRepository requestRepository) : base(navigationService, requestRepository, mediaHandler)
        {
            IsNavigationBarVisible = false;
            _repository = repository;
            SaveCommand = new Command(HandleSaveCommand);
            CancelCommand = new Command(HandleCancelCommand);
            SetDurationCommand = new Command(HandleSetDuration);
            CancelButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Cancel), Translator.Translate("1021", "cancel"), isCentered: false) { Command = CancelCommand };
            SaveButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.OK), Translator.Translate("24522", "save"), isCentered: false, isPrimary: true) { Command = SaveCommand };
            AnalyticsScreenName = "AddCapacity";
            AttachmentBar = new AttachmentBarViewModel(_applicationInfo, requestRepository, navigationService, mediaHandler);
        }

        /// <summary>
        /// Only a PSARequestNavigationParameter carries a planning item; with any other parameter
        /// type, PlanningData and CapacityHeader stay null.
        /// </summary>
        protected override void OnNavigationParameterSet(RequestNavigationParameter parameter)
        {
            base.OnNavigationParameterSet(parameter);
            if (parameter is PSARequestNavigationParameter parm)
            {
                PlanningData = parm.CapacityItem;
                CapacityHeader = new CapacityPlanningCellModel(PlanningData, false);
                CapacityHeader.OnCellAppearing();
            }
        }

        /// <summary>
        /// The upload prefix is assigned before RedrawAttachments, so the redraw already uses the
        /// current prefix.
        /// </summary>
        protected override void OnScreenRedrawn()
        {
            base.OnScreenRedrawn();
            Titlebar.Title = Translator.Translate("39899", "Add Hours");

            AttachmentBar.UploadFileNamePrefix = UploadFileNamePrefix;
            AttachmentBar.RedrawAttachments(CurrentRequest, Mode);
        }

        /// <summary>
        /// Chooses Edit mode for the attachment bar when the request has an attachment list and
        /// None otherwise, then lets InitializeData apply the same choice and clear the loading
        /// state.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            if (CurrentRequest.Attachments != null)
            {
                AttachmentBar.SetMode(CardMode.Edit);
            }
            else
            {
                AttachmentBar.SetMode(CardMode.None);
            }
            InitializeData();
        }



        /// <summary>
        /// Unlike OnInitialized, it also checks CurrentRequest for null before reading Attachments.
        /// </summary>
        private void InitializeData()
        {
            if (CurrentRequest != null && CurrentRequest.Attachments != null)
            {
                AttachmentBar.SetMode(CardMode.Edit);
            }
            else
            {
                AttachmentBar.SetMode(CardMode.None);
            }
            IsLoading = false;
        }

        /// <summary>
        /// The analytics event is sent on every tap, including taps ignored by the double-tap
        /// guard.
        /// </summary>
        public void HandleSetDuration()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ChangeDurationTapped");

            if (!_doubleTapPreventer)
            {
                _doubleTapPreventer = true;

                // The task sleeps on a background thread and then clears the guard, so the picker
                // can open again 500 ms after the last accepted tap.
                Task timer = new Task(() =>
                {
                    System.Threading.Thread.Sleep(500);
                    _doubleTapPreventer = false;
                });

                timer.Start();

                var fly =
                    IoC.Container.Resolve<IDurationPickerViewModel>();
                // Cast to the concrete type because DoneTapped is subscribed on
                // DurationPickerViewModel rather than on the interface.
                var viewModel = fly as DurationPickerViewModel;
                viewModel.DoneTapped += (donesender, donee) =>
                {
                    // The picked hours are written straight into the request property, and the
                    // display string is rebuilt from that property rather than from the raw value.
                    _durationProperty.Value = donee;
                    Duration = PSAHelpers.DurationStringFromQuantity(_durationProperty.Value) ?? "";
                    viewModel.Close(true);
                };
                // The current duration is passed as the flyout parameter, so the picker can start
                // from the value already chosen.
                _navigationService.ShowFlyout<IDurationPickerViewModel>(viewModel, _durationProperty.Value);
            }
        }

        /// <summary>
        /// Leaves without submitting anything.
        /// </summary>
        private async void HandleCancelCommand(object obj)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "CancelTapped");
            await _navigationService.GoBack();
        }

        /// <summary>
        /// Returns DocumentID plus any mandatory, empty property that this screen does not handle
        /// itself; the properties it shows or sets are kept in fields instead. Two separate if
        /// chains test each property, so a mandatory, empty StartDate is both stored in
        /// _startDateProperty and added to the returned list.
        /// </summary>
        protected override List<IRequestProperty> OnPrepareProperties(List<IRequestProperty> properties)
        {
            var modifiedProperties = new List<IRequestProperty>();

            foreach (var property in properties)
            {
                if (nameof(CapacityRequest.StartDate).Equals(property.Name))
                {
                    StartDateField = new DateTimeCellModel(property as IEntityProperty);
                    _startDateProperty = property as RequestProperty<DateTime?>;
                }
                else if (nameof(CapacityRequest.EndDate).Equals(property.Name))
                {
                    _endDateProperty = property as RequestProperty<DateTime?>;
                }
                else if (nameof(CapacityRequest.DocumentID).Equals(property.Name))
                {
                    modifiedProperties.Add(property);
                }
                else if (nameof(CapacityRequest.DurationInHour).Equals(property.Name))
                {
                    _durationProperty = property as RequestProperty<double?>;
                    _durationProperty.Value = 0;
                    _durationProperty.Caption = Translator.Translate("5910", "Duration");
                    Duration = PSAHelpers.DurationStringFromQuantity(_durationProperty.Value) ?? "";
                }

                // Description is the only name matched case-insensitively; all the other names use
                // the default ordinal Equals.
                if ((nameof(CapacityRequest.Description)).Equals(property.Name,
                    StringComparison.OrdinalIgnoreCase))
                {
                    var textProperty = (RequestProperty<string>)property;
                    DescriptionField = new TextCellModel(textProperty);
                }
                else if ((nameof(CapacityRequest.GuidFreeField3)).Equals(property.Name))
                {
                    _capacityReferenceProperty = property as RequestProperty<Guid?>;
                }
                else if (nameof(CapacityRequest.AccountID).Equals(property.Name) ||
                         nameof(CapacityRequest.ResourceID).Equals(property.Name) ||
                         nameof(CapacityRequest.ItemCode).Equals(property.Name) ||
                         nameof(CapacityRequest.DeliverableCode).Equals(property.Name) ||
                         nameof(CapacityRequest.WBSLine).Equals(property.Name) ||
                         nameof(CapacityRequest.ProjectNumber).Equals(property.Name) ||
                         nameof(CapacityRequest.Attachments).Equals(property.Name)
                ){}
                else if (property.IsMandatory &&
                         property.IsEmpty())
                {
                    modifiedProperties.Add(property);
                }
            }

            // Used when the property list holds no Description property, so the description cell
            // is built from the request's own Description.
            if (DescriptionField == null)
            {
                DescriptionField = new TextCellModel(CurrentRequest.Description);
            }

            return modifiedProperties;
        }

        protected override void OnRedrawScreen()
        {
        }

        /// <summary>
        /// The range checks use lifted DateTime? comparisons. If the start date value is null, both
        /// comparisons are false and validation passes. Example: with a planning range of 3–7
        /// March, a start of 2 March shows "must be later than or on" with 3 March and stops; a
        /// start of 8 March shows "must be earlier than or on" with 7 March.
        /// </summary>
        public async void HandleSaveCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "SaveTapped");

            var planningStartDate = default(DateTime?);
            var planningEndDate = default(DateTime?);
            if (PlanningData != null)
            {
                planningStartDate = PlanningData.StartDate.Value;
                planningEndDate = PlanningData.EndDate.Value;
            }
            if (_startDateProperty != null)
            {
                if (_startDateProperty.Value < planningStartDate.Value)
                {
                    await Utilities.ShowErrorMessage(_startDateProperty.Caption + " " + Translator.Translate("35371", "must be later than or on") + " " + DateHelper.DateOnlyFromDate(planningStartDate));

                    return;
                }
            }

            if (_startDateProperty != null)
            {
                if (_startDateProperty.Value > planningEndDate.Value)
                {
                    await Utilities.ShowErrorMessage(_startDateProperty.Caption + " " + Translator.Translate("35370", "must be earlier than or on") + " " + DateHelper.DateOnlyFromDate(planningEndDate));

                    return;
                }
            }

            if (_durationProperty != null)
            {
                // A null duration also compares false here and passes; the message starts with the
                // formatted Duration text rather than a caption.
                if (_durationProperty.Value <= 0)
                {
                    await Utilities.ShowErrorMessage(Duration + " " + Translator.Translate("17699", "must be greater than 0"));

                    return;
                }
            }

            if (_endDateProperty != null)
            {
                _endDateProperty.Value = _startDateProperty.Value;
            }
            // Every exit from here on resets IsLoading, either before returning or after
            // navigating back.
            IsLoading = true;

            try
            {
                // The related properties are made writable before SelectRequestPropertiesForSave
                // builds the list that is submitted.
                if (_startDateProperty.RelatedProperty != null)
                {
                    _startDateProperty.RelatedProperty.IsReadOnly = false;
                }

                if (_endDateProperty != null && _endDateProperty.RelatedProperty != null)
                {
                    _endDateProperty.RelatedProperty.IsReadOnly = false;
                }

                // The submitted request returned by the server replaces CurrentRequest; its
                // RequestId is what attachments and Realize use below.
                CurrentRequest = await _requestRepository.SubmitRequest(CurrentRequest.RequestType, SelectRequestPropertiesForSave());
            }
            catch (CalvetroAuthenticationException ex)
            {
                await Utilities.HandleAuthenticationException(ex);
                IsLoading = false;
                return;
            }
            catch (Exception ex)
            {
                await Utilities.ShowErrorMessage(ex.Message);
                IsLoading = false;
                return;
            }

            // A null result navigates back without linking attachments, calling Realize or sending
            // CapacityAdded.
            if (CurrentRequest == null)
            {
                IsLoading = false;
                await _navigationService.GoBack();
                return;
            }
            // Attachments are linked one at a time; the first failure stops the loop and skips
            // realize, so earlier attachments stay linked and their count stays raised.
            if (AttachmentBar.NewlyUploadedAttachments != null)
            {
                foreach (AttachmentCellModel newattachment in AttachmentBar.NewlyUploadedAttachments)
                {
                    try
                    {
                        await _requestRepository.SaveAttachmentToRequest(CurrentRequest.RequestId, newattachment.Id, newattachment.AttachmentFileName, newattachment.AttachmentFileExtension);
                        // Records the new request's id on the cell after the link succeeds, and
                        // raises the count one attachment at a time.
                        newattachment.DocumentId = CurrentRequest.RequestId;
                        CurrentRequest.AttachmentCount++;
                    }
                    catch (CalvetroAuthenticationException ex)
                    {
                        await Utilities.HandleAuthenticationException(ex);
                        IsLoading = false;
                        return;
                    }
                    catch (Exception ex)
                    {
                        await Utilities.ShowErrorMessage(ex.Message);
                        IsLoading = false;
                        return;
                    }
                }
            }
            try
            {
                // Update the request
                var requestProperties = new List<IRequestProperty>
                {
                    _startDateProperty,
                    _endDateProperty,
                    _durationProperty
                };

                // CurrentRequest is replaced only on a success result. Any other result type still
                // falls through to the message and the navigation back.
                var realized = await _repository.Realize(CurrentRequest.RequestId, requestProperties, true);
                if (realized.ResultType == RealizeResult.RealizeResultType.RealizeResultTypeSuccess)
                {
                    CurrentRequest = realized.Request;
                }
            }
            catch (CalvetroAuthenticationException ex)
            {
                // This catch does not return, so after the authentication handling the message is
                // still sent and the screen closes; other exceptions keep the user on this screen.
                await Utilities.HandleAuthenticationException(ex);
            }
            catch (Exception ex)
            {
                await Utilities.ShowErrorMessage(ex.Message);
                IsLoading = false;
                return;
            }
            // Sent before navigating back, so subscribers can refresh while this screen is
            // closing.
            MessagingCenter.Instance.Send<IAddCapacityViewModel>(this, "CapacityAdded");
            await _navigationService.GoBack();
            IsLoading = false;
        }
    }
}
