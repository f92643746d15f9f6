/*
 * Shows one hour-entry request in full and lets the user realize its hours. OnPrepareProperties
 * copies the request's date and duration properties into a fresh DurationData and calls its
 * SetPeriod. OnScreenRedrawn then hands that data to the appointment header and the hour-entry
 * title bar. Tapping the duration in the title bar opens a duration picker flyout; confirming it
 * calls Realize, which asks the hour-entry repository to realize the request and then either opens
 * the edit card for mandatory fields or reloads. The refresh command reloads the request by its ID
 * and redraws the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Synergy.Interfaces;
using TorveDor.Request.HourEntry.Controls.ViewModels;
using TorveDor.Request.HourEntry.Models;
using TorveDor.Request.HourEntry.Repositories;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using TorveDor.Request.ViewModels;
using Xamarin.Forms;

namespace TorveDor.Request.HourEntry.ViewModels
{
    public partial class HourEntryFullCardViewModel : BaseRequestViewModel, IHourEntryFullCardViewModel
    {
        /// <summary>
        /// Backs IsRefreshing; HandleRefreshCommand sets it back to false once a reload has
        /// finished or failed.
        /// </summary>
        private bool _isRefreshing;
        private readonly IHourEntryRepository _hourEntryRepository;
        /// <summary>
        /// Set once in the constructor and passed to the title bar on each redraw, so a change to
        /// the setting only takes effect for a new instance.
        /// </summary>
        private bool _allowToRealizeOrEdit;
        /// <summary>
        /// Copied from CurrentRequest in OnPrepareProperties; Realize sends this ID to the
        /// hour-entry repository.
        /// </summary>
        private Guid _requestId;
        /// <summary>
        /// Rebuilt on every OnPrepareProperties call; any slot whose property is absent from the
        /// list stays null.
        /// </summary>
        private DurationData _durationData;
        private TitlebarViewModel _cardTitleBar;

        #region Interface Properties

        public AppointmentHeaderViewModel Header { get; }
        public HourEntryTitlebarViewModel HourEntryTitlebar { get; }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                // Returning early on an unchanged value stops RaisePropertyChanged from firing
                // when nothing changed.
                if (_isRefreshing == value)
                    return;
                _isRefreshing = value;
                RaisePropertyChanged(() => IsRefreshing);
            }
        }

        public TitlebarViewModel CardTitleBar
        {
            get => _cardTitleBar;
            set
            {
                // The static Equals accepts null on either side, so clearing the title bar to null
                // does not throw.
                if (Equals(_cardTitleBar, value))
                    return;
                _cardTitleBar = value;
                RaisePropertyChanged(() => CardTitleBar);
            }
        }

        /// <summary>
        /// Runs HandleRefreshCommand, which clears IsRefreshing when it finishes.
        /// </summary>
        public ICommand RefreshCommand { get; }

        #endregion

        public HourEntryFullCardViewModel(
            INavigationService navigationService,
            IRequestRepository requestRepository,
            IMediaHandler mediaHandler,
            IHourEntryRepository hourEntryRepository,
            IApplicationInfo applicationInfo)
            : base(navigationService, requestRepository, mediaHandler)
        {
            _hourEntryRepository = hourEntryRepository;
            AnalyticsScreenName = "HourEntryFullCard";
            // ProcessFlow may be null at this point, hence the null-conditional call.
            ProcessFlow?.SetAnalyticsScreenName(AnalyticsScreenName);

            RefreshCommand = new Command(HandleRefreshCommand);

            Header = new AppointmentHeaderViewModel();
            HourEntryTitlebar = new HourEntryTitlebarViewModel();
            CardTitleBar = new TitlebarViewModel("", true, false);

            HourEntryTitlebar.DurationTapped += TitlebarOnDurationTapped;

            // True only when the setting's value is null or converts to an empty string; any
            // non-empty value turns realizing and editing off in the title bar.
            _allowToRealizeOrEdit =
                applicationInfo.SynergySettings["TimesheetRequestTypeWeek"].Value == null ||
                applicationInfo.SynergySettings["TimesheetRequestTypeWeek"].Value.ToString().Length == 0;
        }

        #region Overriden Methods

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Titlebar
            Titlebar?.SetSubTitle(CurrentRequest.RequestTypeDescription);
            // Multi-line request types still load; the user only receives a message saying lines
            // are not supported.
            if (CurrentRequest.UseMultiLine)
                Utilities.ShowMessage(Translator.Translate("41946", "Request types with 'Lines' functionality are not supported yet in the App."));
        }

        protected override List<IRequestProperty> OnPrepareProperties(List<IRequestProperty> properties)
        {
            // Set the request ID so we have it to do the actions and refreshes
            _requestId = CurrentRequest.RequestId;

            //Add description to properties
            if (CurrentRequest.Description != null)
                properties.Insert(0, CurrentRequest.Description);
            // A new instance on every pass, so values from a previous load never carry over into a
            // refresh.
            _durationData = new DurationData();
            
            // Prepare for a refresh, that way we have unique objects for every property
            foreach (var property in properties.ToList())
            {
                // Names are compared case-insensitively, and a later match overwrites an earlier
                // one. The 'as' cast yields null when the property's generic type differs, so a
                // StartDate that is not a DateTime? property leaves its slot empty.
                if ("StartDate".Equals(property.Name, StringComparison.OrdinalIgnoreCase))
                {
                    _durationData.StartDatePlanned = property as RequestProperty<DateTime?>;
                } 
                else if ("EndDate".Equals(property.Name, StringComparison.OrdinalIgnoreCase))
                {
                    _durationData.EndDatePlanned = property as RequestProperty<DateTime?>;
                }
                else if ("StartDateRealized".Equals(property.Name, StringComparison.OrdinalIgnoreCase))
                {
                    _durationData.StartDateRealized = property as RequestProperty<DateTime?>;
                }
                else if ("EndDateRealized".Equals(property.Name, StringComparison.OrdinalIgnoreCase))
                {
                    _durationData.EndDateRealized = property as RequestProperty<DateTime?>;
                }
                else if ("DurationInHour".Equals(property.Name, StringComparison.OrdinalIgnoreCase))
                {
                    _durationData.DurationPlanned = property as RequestProperty<double?>;
                }
                else if ("QuantityRealized".Equals(property.Name, StringComparison.OrdinalIgnoreCase))
                {
                    // The QuantityRealized property fills the DurationInvoiced slot, not
                    // DurationRealized.
                    _durationData.DurationInvoiced = property as RequestProperty<double?>;
                }
                else if ("DurationInHourRealized".Equals(property.Name, StringComparison.OrdinalIgnoreCase))
                {
                    _durationData.DurationRealized = property as RequestProperty<double?>;
                }
            }

            // Prep the duration data according to the passed in properties
            PrepareDurationData();

            // Returns the same list it received, with the description inserted at index 0 when one
            // exists.
            return properties;
        }

        /// <summary>
        /// Nothing is drawn here; the header and the title bar are updated in OnScreenRedrawn.
        /// </summary>
        protected override void OnRedrawScreen()
        {
        }

        protected override void OnScreenRedrawn()
        {
            base.OnScreenRedrawn();

            // Depends on _durationData from OnPrepareProperties, so that must have run before the
            // screen is first redrawn.
            Header.Redraw(_durationData.StartDate, _durationData.EndDate);
            HourEntryTitlebar?.Refresh(CurrentRequest, _allowToRealizeOrEdit, _durationData);
        }        
        //Handle cancelled request
        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();

            // Cancelling the load also cancels the request repository's work.
            _requestRepository.Cancel();
        }
        #endregion

        #region Event Handlers
        private void TitlebarOnDurationTapped(object sender, EventArgs e)
        {
            // IfUnresolved.Throw makes resolution throw instead of returning null. Only the
            // concrete DurationPickerViewModel goes on; any other implementation makes the tap do
            // nothing.
            var durationVMInstance = IoC.Container.Resolve<IDurationPickerViewModel>(IfUnresolved.Throw);
            if (durationVMInstance is DurationPickerViewModel vm)
            {
                // Realizes with the picked duration, logs the event, then closes the picker.
                vm.DoneTapped += (sender2, newDuration) =>
                {
                    Realize(newDuration);
                    AnalyticsCore.SendEvent(AnalyticsScreenName, "RealizedFromDurationPicker");
                    vm.Close(true);
                };

                // The picker opens with the planned duration as its starting value, or at zero when
                // the request carried no DurationInHour property.
                _navigationService.ShowFlyout<IDurationPickerViewModel>(vm, _durationData.DurationPlanned?.Value);

                AnalyticsCore.SendEvent(AnalyticsScreenName, "DurationTapped");
            }
        }

        /// <summary>
        /// An async void method: callers cannot await it, so every failure is caught and shown
        /// inside.
        /// </summary>
        private async void Realize(double? newDuration = null)
        {
            try
            {
                RealizeResult result = null;

                //Include dateTime property where we can get "Duration realized" value which is actually defaulted to Duration value after checking "Realize without modification" toggle button.
                if (!newDuration.HasValue && _durationData != null && _durationData.DurationRealized != null)
                {
                    if(_durationData.DurationRealized.Value!=null)
                    {
                        // If planned is 8 and realized is 6.5, newDuration becomes 6.5 and
                        // RealizeWithNewDuration is used. If both are 8, newDuration stays null
                        // and the plain Realize call is made.
                        if(_durationData.DurationRealized.Value.Value!=_durationData.DurationPlanned.Value.Value)
                        {
                            newDuration = _durationData.DurationRealized.Value;
                        }
                    }
                }

                if (newDuration.HasValue)
                {
                    result = await _hourEntryRepository.RealizeWithNewDuration(_requestId, newDuration);
                }
                else
                {
                    result = await _hourEntryRepository.Realize(_requestId);
                }

                // A mandatory-fields result opens the edit card in MandatoryAction mode with the
                // returned action. Any other result reloads the request, shows a notification and
                // sends "WorkflowRefresh" to subscribers.
                if (result.ResultType == RealizeResult.RealizeResultType.RealizeResultTypeMandatoryFields)
                {
                    // Go to Request Card Edit screen to fill the mandatory data
                    await _navigationService.NavigateTo<IRequestCardEditViewModel>(new RequestNavigationParameter(result.Request.RequestId, CardMode.MandatoryAction, result.Action));
                }
                else
                {
                    // HandleRefreshCommand is not awaited, so the notification and message go out
                    // before the reload completes.
                    HandleRefreshCommand();
                    NotificationService.ShowNotificationBarOnly(
                        Translator.Translate("41861", "Your hours have been submitted"), string.Empty, 0);
                    MessagingCenter.Instance.Send<BaseRequestViewModel>(this, "WorkflowRefresh");
                }
            }
            catch (CalvetroAuthenticationException error)
            {
                // Authentication failures get their own handling; this catch must stay ahead of
                // the general Exception catch.
                await Utilities.HandleAuthenticationException(error);
            }
            catch (Exception e)
            {
                await Utilities.ShowErrorMessage(e.Message);
            }
        }
        #endregion

        #region Command Handlers
        private async void HandleRefreshCommand()
        {
            // Holds the loading state for the whole reload and clears it after the try block.
            IsLoading = true;

            try
            {
                // The reloaded request replaces CurrentRequest, and RedrawScreen then draws the
                // screen from it.
                CurrentRequest = await _requestRepository.GetRequest(CurrentRequest.RequestId);
                RedrawScreen();
            }
            catch (CalvetroAuthenticationException ex)
            {
               await Utilities.HandleAuthenticationException(ex);
            }
            catch (Exception e)
            {
                await Utilities.ShowErrorMessage(e.Message);
            }

            // Reached after a successful reload or a handled error, so both flags are cleared
            // either way.
            IsLoading = false;
            IsRefreshing = false;
        }

        #endregion


        /// <summary>
        /// _durationData is only assigned in OnPrepareProperties, hence the null-conditional call.
        /// </summary>
        private void PrepareDurationData()
        {
            _durationData?.SetPeriod();
        }
    }
}
