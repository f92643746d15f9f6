/*
 * Shows one existing sick-leave request as a read-only card. The base request view model passes
 * the request's properties to OnPrepareProperties, which takes out the duration and the start and
 * end dates, drops two fields and returns the rest for generic display. The duration property is
 * stored in a field and formatted by BuildDuration, while the dates go to BuildSpecificFields,
 * which fills the date and time labels and the end-date flags. An edit button in the title bar
 * logs an analytics event and navigates to the sick-leave editor in Edit mode for the same request
 * id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using TorveDor.Absence.Helpers;
using TorveDor.Absence.Constants;
using TorveDor.Request.Helpers;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using TorveDor.Request.ViewModels;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace TorveDor.Absence.ViewModels
{
    public class SickLeaveCardViewModel : BaseRequestViewModel, ISickLeaveCardViewModel
    {
        private string _startDateLabel;
        private string _startDate;
        private string _endDate;
        private string _duration;
        private string _durationUnit;
        private bool _hasEndDate;
        private bool _hasNoEndDate;
        private string _startTime;
        private string _endTime;
        /// <summary>
        /// Holds whichever DurationInHour or DurationInDay property was seen last in
        /// OnPrepareProperties, so BuildDuration can read its name and value.
        /// </summary>
        private RequestProperty<double?> _durationProperty;
        private ICommand _editCommand;

        public string StartDateLabel
        {
            get { return _startDateLabel; }
            set
            {
                // Ordinal comparison means assigning an identical string raises no
                // PropertyChanged, and the same guard is used by every setter here.
                if ( string.Equals(_startDateLabel, value, StringComparison.Ordinal) )
                    return;

                _startDateLabel = value;
                OnPropertyChanged(nameof(StartDateLabel));
            }
        }

        /// <summary>
        /// Computed on each read and never announced through PropertyChanged, so the view only
        /// picks it up when the binding first reads it.
        /// </summary>
        public string EndDateLabel => Translator.Translate("8166","to");

        public string StartDate
        {
            get { return _startDate; }
            set
            {
                if ( string.Equals(_startDate, value, StringComparison.Ordinal) )
                    return;

                _startDate = value;
                OnPropertyChanged(nameof(StartDate));
            }
        }

        public string EndDate
        {
            get { return _endDate; }
            set
            {
                if ( string.Equals(_endDate, value, StringComparison.Ordinal) )
                    return;

                _endDate = value;
                OnPropertyChanged(nameof(EndDate));
            }
        }

        public string Duration
        {
            get { return _duration; }
            set
            {
                if ( string.Equals(_duration, value, StringComparison.Ordinal) )
                    return;

                _duration = value;
                OnPropertyChanged(nameof(Duration));
            }
        }

        public string DurationUnit
        {
            get { return _durationUnit; }
            set
            {
                if ( string.Equals(_durationUnit, value, StringComparison.Ordinal) )
                    return;

                _durationUnit = value;
                OnPropertyChanged(nameof(DurationUnit));
            }
        }

        /// <summary>
        /// Kept as the exact opposite of HasNoEndDate by BuildSpecificFields, so the view can bind
        /// to either flag.
        /// </summary>
        public bool HasEndDate
        {
            get => _hasEndDate;
            set
            {
                if ( _hasEndDate == value )
                    return;

                _hasEndDate = value;
                OnPropertyChanged(nameof(HasEndDate));
            }
        }

        public bool HasNoEndDate
        {
            get => _hasNoEndDate;
            set
            {
                if ( _hasNoEndDate == value )
                    return;

                _hasNoEndDate = value;
                OnPropertyChanged(nameof(HasNoEndDate));
            }
        }

        /// <summary>
        /// These icon properties call the loader again on every read rather than caching a stream.
        /// </summary>
        public Stream SickLeaveIcon => SvgIconLoader.GetStream(GetType(), AbsenceIcons.SickLeave);

        public Stream EndSickIcon => SvgIconLoader.GetStream(GetType(), AbsenceIcons.EndSickLeave);

        public Stream StartSickIcon => SvgIconLoader.GetStream(GetType(), AbsenceIcons.StartSickLeave);

        public string StartTime
        {
            get { return _startTime; }
            set
            {
                if ( string.Equals(_startTime, value, StringComparison.Ordinal) )
                    return;

                _startTime = value;
                OnPropertyChanged(nameof(StartTime));
            }
        }

        public string EndTime
        {
            get { return _endTime; }
            set
            {
                if ( string.Equals(_endTime, value, StringComparison.Ordinal) )
                    return;

                _endTime = value;
                OnPropertyChanged(nameof(EndTime));
            }
        }

        public SickLeaveCardViewModel(INavigationService navigationService, IRequestRepository requestRepository, IMediaHandler mediaHandler) : base(navigationService, requestRepository, mediaHandler)
        {
            AnalyticsScreenName = "SickLeaveCard";
            // The screen name must be set before this call so the process flow receives it, and
            // ProcessFlow may be null here.
            ProcessFlow?.SetAnalyticsScreenName(AnalyticsScreenName);

            // The command is created before the title bar button so the button is wired to a
            // non-null command.
            EditCommand = new Command(HandleEditCommand);
            Mode = CardMode.View;

            Titlebar.AddRightButton(SvgIconLoader.GetStream(CyveTix.App.Constants.CoreIcons.Edit), Translator.Translate("25319","edit"), EditCommand);
        }

        protected override List<IRequestProperty> OnPrepareProperties(List<IRequestProperty> properties)
        {
            var propList = new List<IRequestProperty>();
            DateTime? startDate = null;
            DateTime? endDate = null;
            foreach ( var p in properties )
            {
                // The cast assumes the duration property is a RequestProperty<double?>, and any
                // other type throws InvalidCastException. If both names are present, the later one
                // wins because each match overwrites the field and rebuilds the labels.
                if ( "DurationInHour".Equals(p.Name, StringComparison.OrdinalIgnoreCase) || "DurationInDay".Equals(p.Name, StringComparison.OrdinalIgnoreCase) )
                {
                    _durationProperty = (RequestProperty<double?>)p;
                    BuildDuration();
                    continue;
                }

                // These two properties are neither displayed nor used.
                if ( "SecurityLevel".Equals(p.Name,StringComparison.OrdinalIgnoreCase) || "ResourceID".Equals(p.Name, StringComparison.OrdinalIgnoreCase) )
                    continue;

                if ( "StartDate".Equals(p.Name, StringComparison.OrdinalIgnoreCase) )
                {
                    // Start and end dates are kept out of the returned list because they are shown
                    // by the dedicated date fields instead.
                    startDate = RequestDateHelper.DateTimeFromRequestProperty((RequestProperty<DateTime?>)p);
                    continue;
                }

                if ( "EndDate".Equals(p.Name, StringComparison.OrdinalIgnoreCase) )
                {
                    endDate = RequestDateHelper.DateTimeFromRequestProperty((RequestProperty<DateTime?>)p);
                    continue;
                }

                propList.Add(p);
            }

            // Runs once after the loop so both dates are known. A request with no StartDate
            // property passes null here. For example, StartDate, EndDate, DurationInDay and Reason
            // return a list holding only Reason.
            BuildSpecificFields(startDate, endDate);

            return propList;
        }

        protected override void OnRedrawScreen()
        {
            // Falls back to the request type description when Description is null, empty or
            // whitespace.
            Titlebar.Title = !string.IsNullOrWhiteSpace(CurrentRequest.Description?.ToString()) ? CurrentRequest.Description.ToString() : CurrentRequest.RequestTypeDescription;
            Titlebar?.SetSubTitle(CurrentRequest.StatusDescription);
        }

        /// <summary>
        /// Turns the stored duration property into the Duration and DurationUnit strings, and does
        /// nothing if no duration property was found.
        /// </summary>
        private void BuildDuration()
        {
            if ( _durationProperty != null )
            {
                var sign = 0;

                var isHours = "DurationInHour".Equals(_durationProperty.Name, StringComparison.OrdinalIgnoreCase);

                // we need the absolute value because Synergy returns an negative value when [sign == -1]
                var duration = _durationProperty.Value.HasValue ? Math.Abs(_durationProperty.Value.Value) : 0;

                // A missing value becomes 0, and rounding to two decimals away from zero turns
                // 7.456 into 7.46.
                duration = Math.Round(duration, 2, MidpointRounding.AwayFromZero);

                // The singular unit is used only when the rounded value is exactly 1, so 0.999
                // becomes 1 and gives "Day", while 0 or 1.5 gives the plural.
                if ( duration == 1 )
                    DurationUnit = isHours ? Translator.Translate("21888", "Hour") : Translator.Translate("5933", "Day");
                else
                    DurationUnit = isHours ? Translator.Translate("1723", "Hours") : Translator.Translate("1722", "Days");

                var durationSign = sign != 0 ? "-" : "";

                // Interpolation formats the double with the current culture, so 7.5 may show as
                // "7.5" or "7,5".
                Duration = $"{durationSign}{duration}";
            }
        }

        /// <summary>
        /// A null end date means the leave is open-ended. In that case the start label reads
        /// "since", and EndDate holds translated text rather than a date.
        /// </summary>
        private void BuildSpecificFields(DateTime? startDate, DateTime? endDate)
        {
            HasEndDate = endDate != null;
            HasNoEndDate = !HasEndDate;

            // Assigned first and overwritten in the open-ended branch, so that case can raise two
            // change notifications.
            StartDateLabel = Translator.Translate("5007","from");
            if ( HasNoEndDate )
            {
                StartDateLabel = Translator.Translate("281","since");
                // StartTime and EndTime are not touched in the open-ended case and keep any
                // earlier value.
                StartDate = DateHelper.DateOnlyFromDate(startDate);
                EndDate = Translator.Translate("37893","No End Date");
            }
            else
            {
                // All day or part of day
                if ( DateHelper.IsAllDay(startDate, endDate) )
                {
                    // All-day leave shows dates only, so the time fields keep whatever they held
                    // before.
                    StartDate = DateHelper.DateOnlyFromDate(startDate);
                    EndDate = DateHelper.DateOnlyFromDate(endDate);
                }
                else
                {
                    // Part-day leave adds the start and end times next to the dates.
                    StartDate = DateHelper.DateOnlyFromDate(startDate);
                    EndDate = DateHelper.DateOnlyFromDate(endDate);
                    StartTime = DateHelper.TimeOnlyFromDate(startDate);
                    EndTime = DateHelper.TimeOnlyFromDate(endDate);
                }
            }

        }


        #region Commands

        public ICommand EditCommand
        {
            get { return _editCommand; }
            set
            {
                if ( Equals(_editCommand, value) )
                    return;

                _editCommand = value;
                OnPropertyChanged(nameof(EditCommand));
            }
        }

        private void HandleEditCommand()
        {
            // The analytics event is sent before navigation, under the screen name set in the
            // constructor.
            Analytics.SendEvent(AnalyticsScreenName, "EditTapped");
            // Passes the current request id with CardMode.Edit so the opened view model loads this
            // request for editing.
            _navigationService.NavigateTo<INewSickLeaveViewModel>(new RequestNavigationParameter(CurrentRequest.RequestId, CardMode.Edit));
        }

        #endregion


    }
}
