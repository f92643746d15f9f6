/*
 * Drives an appointment card whose main job is a date summary. OnPrepareProperties scans the
 * request's properties for ones named StartDate and EndDate, ignoring case, and caches their
 * values in two fields. OnScreenRedrawn then calls BuildDate, which turns those fields into either
 * one label with one icon or a left and a right label, each with an icon. The DateSingleColumn and
 * DateTwoColumns flags tell the view which layout to show. Refresh reloads the request by id and
 * redraws, and cancelling a load also cancels the repository.
 */
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.Exceptions;
using TorveDor.Request.Constants;
using TorveDor.Request.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Windows.Input;
using TorveDor.Request.Helpers;

namespace TorveDor.Request.ViewModels
{
    public class AppointmentCardViewModel : BaseRequestViewModel, IAppointmentCardViewModel
    {
        /// <summary>
        /// Written by OnPrepareProperties and read by BuildDate; null when no such property was
        /// found or it gave no value. They are only ever assigned, never cleared, so a later
        /// request without the property keeps the value found earlier.
        /// </summary>
        DateTime? _startDate;
        DateTime? _endDate;

        Stream _dateLeftIcon;
        public Stream DateLeftIcon
        {
            get
            {
                return _dateLeftIcon;
            }
            set
            {
                // Stream does not override Equals, so this is a reference check: a freshly loaded
                // icon stream always raises a change.
                if (Equals(_dateLeftIcon, value))
                {
                    return;
                }
                _dateLeftIcon = value;
                OnPropertyChanged();
            }
        }

        string _dateLeftLabel;
        public string DateLeftLabel
        {
            get
            {
                return _dateLeftLabel;
            }
            set
            {
                // string.Equals compares ordinally, so only an identical label, or null against
                // null, skips the notification.
                if (string.Equals(_dateLeftLabel, value))
                {
                    return;
                }
                _dateLeftLabel = value;
                OnPropertyChanged();
            }
        }

        Stream _dateRightIcon;
        public Stream DateRightIcon
        {
            get
            {
                return _dateRightIcon;
            }
            set
            {
                if (Equals(_dateRightIcon, value))
                {
                    return;
                }
                _dateRightIcon = value;
                OnPropertyChanged();
            }
        }

        string _dateRightLabel;
        public string DateRightLabel
        {
            get
            {
                return _dateRightLabel;
            }
            set
            {
                if (string.Equals(_dateRightLabel, value))
                {
                    return;
                }
                _dateRightLabel = value;
                OnPropertyChanged();
            }
        }

        Stream _dateSingleIcon;
        public Stream DateSingleIcon
        {
            get
            {
                return _dateSingleIcon;
            }
            set
            {
                if (Equals(_dateSingleIcon, value))
                {
                    return;
                }
                _dateSingleIcon = value;
                OnPropertyChanged();
            }
        }

        string _dateSingleLabel;
        public string DateSingleLabel
        {
            get
            {
                return _dateSingleLabel;
            }
            set
            {
                if (string.Equals(_dateSingleLabel, value))
                {
                    return;
                }
                _dateSingleLabel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// BuildDate sets this together with DateSingleColumn in every branch, always to the
        /// opposite value, so only one layout is visible at a time.
        /// </summary>
        bool _dateTwoColumns;
        public bool DateTwoColumns
        {
            get
            {
                return _dateTwoColumns;
            }
            set
            {
                if (_dateTwoColumns == value)
                {
                    return;
                }
                _dateTwoColumns = value;
                OnPropertyChanged();
            }
        }

        bool _dateSingleColumn;
        public bool DateSingleColumn
        {
            get
            {
                return _dateSingleColumn;
            }
            set
            {
                if (_dateSingleColumn == value)
                {
                    return;
                }
                _dateSingleColumn = value;
                OnPropertyChanged();
            }
        }

        public AppointmentCardViewModel(
            INavigationService navigationService,
            Repositories.IRequestRepository repository,
            CyveTix.App.Interfaces.IMediaHandler mediaHandler
            )
            : base(navigationService, repository, mediaHandler)
        {
            AnalyticsScreenName = "AppointmentCard";
            ProcessFlow?.SetAnalyticsScreenName(AnalyticsScreenName);
            RefreshCommand = new Xamarin.Forms.Command(HandleRefreshCommand);
        }

        public ICommand RefreshCommand { get; private set; }

        bool _isRefreshing;
        public bool IsRefreshing
        {
            get
            {
                return _isRefreshing;
            }
            set
            {
                if(_isRefreshing == value) { return; }
                _isRefreshing = value;
                OnPropertyChanged();
            }
        }

        async void HandleRefreshCommand()
        {
            IsLoading = true;
            try
            {
                // On a failed reload CurrentRequest keeps its previous value, and both flags are
                // still cleared after the handled error.
                CurrentRequest = await _requestRepository.GetRequest(CurrentRequest.RequestId);
                RedrawScreen();
            }
            catch (CalvetroAuthenticationException ex)
            {
                await Utilities.HandleAuthenticationException(ex);
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex, null);
            }

            IsLoading = false;
            IsRefreshing = false;
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            if (Mode == CardMode.View)
            {
                Titlebar?.AddRightButton(EditButton);
            }
        }

        protected override List<IRequestProperty> OnPrepareProperties(List<IRequestProperty> properties)
        {
            // A property named StartDate or EndDate must be a RequestProperty<DateTime?>; any
            // other type makes the cast throw InvalidCastException.
            foreach (var rp in CurrentRequest.RequestProperties)
            {
                if ("StartDate".Equals(rp.Name, StringComparison.OrdinalIgnoreCase))
                {
                    _startDate = ((RequestProperty<DateTime?>)rp).DateTimeFromRequestProperty();
                }
                else if ("EndDate".Equals(rp.Name, StringComparison.OrdinalIgnoreCase))
                {
                    _endDate = ((RequestProperty<DateTime?>)rp).DateTimeFromRequestProperty();
                }
            }

            // The list is returned untouched; this override only captures the dates as a side
            // effect.
            return properties;
        }

        protected override void OnRedrawScreen()
        {
        }


        /// <summary>
        /// BuildDate runs after the base redraw and reads whatever dates the last
        /// OnPrepareProperties call left in the fields.
        /// </summary>
        protected override void OnScreenRedrawn()
        {
            base.OnScreenRedrawn();
            BuildDate();
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            _requestRepository.Cancel();
        }

        /// <summary>
        /// Picks a display based on which dates exist, whether DateHelper counts the range as all
        /// day, and whether both dates fall on the same day. Each branch writes only the labels and
        /// icons of its own layout, so the other layout keeps its old values but is hidden by the
        /// flags.
        /// </summary>
        void BuildDate()
        {
            if (_startDate != null && _endDate != null)
            {
                // With both dates present there are four cases. For example, a 09:00 to 10:30
                // appointment within one day becomes a single label of the date followed by 09:00
                // - 10:30, shown next to the calendar icon.
                if (DateHelper.IsAllDay(_startDate, _endDate))
                {
                    // all day : actuals 2 headers, 1 field : same day
                    if (DateHelper.IsSameDay(_startDate, _endDate))
                    {
                        DateTwoColumns = false;
                        DateSingleColumn = true;
                        DateSingleLabel = $"{DateHelper.DateOnlyFromDate(_startDate)}, {Translator.Translate("39697", "all day")}" ;
                        DateSingleIcon = SvgIconLoader.GetStream(GetType(), RequestIcons.Calendar);
                    }
                    else
                    {
                        // An all-day range spanning different days shows only the start date on
                        // the left and only the end date on the right, with the start and end
                        // icons.
                        DateTwoColumns = true;
                        DateSingleColumn = false;
                        DateLeftLabel = DateHelper.DateOnlyFromDate(_startDate); 
                        DateRightLabel = DateHelper.DateOnlyFromDate(_endDate);
                        DateLeftIcon = SvgIconLoader.GetStream(GetType(), RequestIcons.StartDate);
                        DateRightIcon = SvgIconLoader.GetStream(GetType(), RequestIcons.EndDate);
                    }
                }
                else
                {
                    // not all day : actuals 2 headers, 1 field: same day
                    if (DateHelper.IsSameDay(_startDate, _endDate))
                    {
                        DateTwoColumns = false;
                        DateSingleColumn = true;
                        DateSingleLabel = $"{DateHelper.DateOnlyFromDate(_startDate)}, {DateHelper.TimeOnlyFromDate(_startDate)} - {DateHelper.TimeOnlyFromDate(_endDate)}" ;
                        DateSingleIcon = SvgIconLoader.GetStream(GetType(), RequestIcons.Calendar);
                    }
                    else
                    {
                        // not all day : actuals 2 headers, 2 fields: twice day + time
                        DateTwoColumns = true;
                        DateSingleColumn = false;
                        // The \n puts the time on a second line under the date.
                        DateLeftLabel = $"{DateHelper.DateOnlyFromDate(_startDate)}\n{DateHelper.TimeOnlyFromDate(_startDate)}" ;

                        // An end whose date part equals DateTime.MinValue's date, the lowest a
                        // DateTime can hold, carries only a time of day, so the right label shows
                        // just that time.
                        if (_endDate.Value.Date == DateTime.MinValue.Date)
                        {
                            DateRightLabel = $"{DateHelper.TimeOnlyFromDate(_endDate)}";
                        }
                        else
                        {
                            DateRightLabel = $"{DateHelper.DateOnlyFromDate(_endDate)}\n{DateHelper.TimeOnlyFromDate(_endDate)}" ;
                        }
                        DateLeftIcon = SvgIconLoader.GetStream(GetType(), RequestIcons.StartDate);
                        DateRightIcon = SvgIconLoader.GetStream(GetType(), RequestIcons.EndDate);
                    }
                }
            }
            else if (_startDate != null)
            {
                // With only a start date, a single label reads the translated "starts" followed by
                // the full date and time, with the start icon.
                DateTwoColumns = false;
                DateSingleColumn = true;
                DateSingleLabel = $"{Translator.Translate("41546", "starts")} {DateHelper.DateTimeFromDate(_startDate)}";
                DateSingleIcon = SvgIconLoader.GetStream(GetType(), RequestIcons.StartDate);
            }
            else if (_endDate != null)
            {
                // With only an end date, this mirrors the start-only case, using "ends" and the
                // end icon.
                DateTwoColumns = false;
                DateSingleColumn = true;
                DateSingleLabel = $"{Translator.Translate("41547", "ends")} {DateHelper.DateTimeFromDate(_endDate)}";
                DateSingleIcon = SvgIconLoader.GetStream(GetType(), RequestIcons.EndDate);
            }
            else
            {
                // When neither date is found, the translated "no data found" text is shown with
                // the calendar icon, still in the single-column layout.
                DateTwoColumns = false;
                DateSingleColumn = true;
                DateSingleLabel = Translator.Translate("6450", "no data found");
                DateSingleIcon = SvgIconLoader.GetStream(GetType(), RequestIcons.Calendar);
            }
        }
    }
}
