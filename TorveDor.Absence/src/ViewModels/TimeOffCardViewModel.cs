/*
 * Turns one time-off request into the fields of a card: OnPrepareProperties walks the request's
 * properties, sends the duration to BuildDuration and the start and end dates to
 * BuildSpecificFields, and returns the rest for the generic property list. OnRedrawScreen fills
 * the title bar from the same CurrentRequest. The constructor adds an edit button to the title
 * bar, and HandleEditCommand uses it to open the request again in edit mode. The display strings
 * are held in fields and exposed through change-notifying properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.Synergy.DataModels;
using TorveDor.Absence.Helpers;
using TorveDor.Absence.Constants;
using TorveDor.Request.Helpers;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using TorveDor.Request.ViewModels;
using Xamarin.Forms;

namespace TorveDor.Absence.ViewModels
{
    /// <summary>
    /// Read-only card for one time-off request showing dates, times, duration and an edit button in
    /// the title bar.
    /// </summary>
    public class TimeOffCardViewModel : BaseRequestViewModel, ITimeOffCardViewModel
    {
        #region Fields

        /// <summary>
        /// Set during the last OnPrepareProperties pass. Its Name later decides hours versus days
        /// in BuildDuration. If a request has neither duration property, the field keeps its
        /// earlier value and Duration is not rebuilt.
        /// </summary>
        RequestProperty<double?> _durationProperty;
        
        /// <summary>
        /// Formatted display strings for the view. Each setter below raises PropertyChanged only
        /// when the text changes under an ordinal comparison, so preparing the same request again
        /// sends no notifications.
        /// </summary>
        string _startDate;
        string _endDate;
        string _startTime;
        string _endTime;
        string _duration;
        string _durationUnit;
        
        ICommand _editCommand;

        #endregion

        #region Public properties
        
        /// <summary>
        /// Expression-bodied, so the text is translated again on every read.
        /// </summary>
        public string StartDateLabel => Translator.Translate("5007", "from");
        public string EndDateLabel => Translator.Translate("8166", "to");
        
        public string StartDate 
        {
            get => _startDate;
            set
            {
                if (string.Equals(_startDate, value, StringComparison.Ordinal)) return;
                _startDate = value;
                OnPropertyChanged(nameof(StartDate));
            }
        }

        public string EndDate 
        {
            get => _endDate;
            set
            {
                if (string.Equals(_endDate, value, StringComparison.Ordinal)) return;
                _endDate = value;
                OnPropertyChanged(nameof(EndDate));
            }
        }

        public string StartTime 
        {
            get => _startTime;
            set
            {
                if (string.Equals(_startTime, value, StringComparison.Ordinal)) return;
                _startTime = value;
                OnPropertyChanged(nameof(StartTime));
            }
        }

        public string EndTime 
        {
            get => _endTime;
            set
            {
                if (string.Equals(_endTime, value, StringComparison.Ordinal)) return;
                _endTime = value;
                OnPropertyChanged(nameof(EndTime));
            }
        }

        public string Duration 
        {
            get => _duration;
            set
            {
                if (string.Equals(_duration, value, StringComparison.Ordinal)) return;
                _duration = value;
                OnPropertyChanged(nameof(Duration));
            }
        }

        public string DurationUnit 
        {
            get => _durationUnit;
            set
            {
                if (string.Equals(_durationUnit, value, StringComparison.Ordinal)) return;
                _durationUnit = value;
                OnPropertyChanged(nameof(DurationUnit));
            }
        }
        
        /// <summary>
        /// A new stream is requested on every read of these properties; none is cached.
        /// </summary>
        public Stream StartDateIcon => SvgIconLoader.GetStream(GetType(), AbsenceIcons.StartTimeOff);
        public Stream EndDateIcon => SvgIconLoader.GetStream(GetType(), AbsenceIcons.EndTimeOff);

        #endregion

        #region Constructors

        public TimeOffCardViewModel(INavigationService navigationService, IRequestRepository requestRepository, IMediaHandler mediaHandler)
            : base(navigationService, requestRepository, mediaHandler)
        {
            AnalyticsScreenName = "TimeOffCard";
            // The screen name must be set before this call so the process flow picks it up. The
            // null-conditional call skips the step when there is no ProcessFlow.
            ProcessFlow?.SetAnalyticsScreenName(AnalyticsScreenName);
            
            EditCommand = new Command(HandleEditCommand);
            // The button receives the EditCommand instance that exists at this moment. Creating
            // the command after this line would give the button a null command.
            Titlebar.AddRightButton(SvgIconLoader.GetStream(CoreIcons.Edit), Translator.Translate("25319", "edit"), EditCommand);
        }

        #endregion

        #region Override methods

        /// <summary>
        /// Splits the request's properties: duration, dates, security level and resource id feed
        /// dedicated fields or are hidden, and everything else is returned for the generic list.
        /// AccountID and ProjectNumber appear only when mandatory.
        /// </summary>
        protected override List<IRequestProperty> OnPrepareProperties(List<IRequestProperty> properties)
        {
            // Keeps the order found in CurrentRequest. Mandatory AccountID and ProjectNumber are
            // put in front of it at the end.
            var userOptionalProperties = new List<IRequestProperty>();

            // Both stay null when the request has no StartDate or EndDate property, and are passed
            // on as null.
            DateTime? startDate = null;
            DateTime? endDate = null;

            IRequestProperty accountIDProperty = null;
            IRequestProperty projectNumberProperty = null;
            
            // Iterates CurrentRequest.RequestProperties, not the properties argument.
            foreach (var property in CurrentRequest.RequestProperties)
            {
                // Names are matched case-insensitively. If a request has both DurationInHour and
                // DurationInDay, each one overwrites _durationProperty and rebuilds the text, so
                // the later one in the list wins.
                if ("DurationInHour".Equals(property.Name, StringComparison.OrdinalIgnoreCase) ||
                    "DurationInDay".Equals(property.Name, StringComparison.OrdinalIgnoreCase))
                {
                    // The cast assumes either duration property holds a nullable double; another
                    // type throws here.
                    _durationProperty = (RequestProperty<double?>)property;
                    BuildDuration();
                    continue;
                }

                if ("SecurityLevel".Equals(property.Name, StringComparison.OrdinalIgnoreCase) ||
                    "ResourceID".Equals(property.Name, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if ("StartDate".Equals(property.Name, StringComparison.OrdinalIgnoreCase))
                {
                    // The cast requires StartDate to be a nullable DateTime property; any other
                    // type throws here. The same holds for EndDate below.
                    startDate = RequestDateHelper.DateTimeFromRequestProperty((RequestProperty<DateTime?>)property);
                    continue;
                }

                if ("EndDate".Equals(property.Name, StringComparison.OrdinalIgnoreCase))
                {
                    endDate = RequestDateHelper.DateTimeFromRequestProperty((RequestProperty<DateTime?>)property);
                    continue;
                }

                if ("AccountID".Equals(property.Name, StringComparison.OrdinalIgnoreCase))
                {
                    accountIDProperty = property;
                    continue;
                }

                if ("ProjectNumber".Equals(property.Name, StringComparison.OrdinalIgnoreCase))
                {
                    projectNumberProperty = property;
                    continue;
                }
                
                // Every property that matches none of the names above goes to the generic list.
                userOptionalProperties.Add(property);
            }
            
            // Runs once, after the loop, so both dates are known together. It runs even when one
            // or both dates are null.
            BuildSpecificFields(startDate, endDate);

            // A non-mandatory AccountID is left out of the returned list altogether, not appended
            // at the end. ProjectNumber is handled the same way.
            if (accountIDProperty != null && accountIDProperty.IsMandatory)
                userOptionalProperties.Insert(0, accountIDProperty);

            // Inserted after AccountID at index 0, so ProjectNumber ends up first and AccountID
            // second.
            if (projectNumberProperty != null && projectNumberProperty.IsMandatory)
                userOptionalProperties.Insert(0, projectNumberProperty);

            return userOptionalProperties;
        }

        protected override void OnRedrawScreen()
        {
            // Title and subtitle are read from CurrentRequest each time the screen is redrawn.
            Titlebar.SetTitle(CurrentRequest.Description.Value);
            Titlebar.SetSubTitle(CurrentRequest.StatusDescription);
        }
        
        #endregion

        #region Private methods

        /// <summary>
        /// Formats the duration as an absolute value rounded to two decimals, with a singular unit
        /// only for exactly 1. For example -7.505 hours gives "7.51" and "HOURS", and a missing
        /// value gives "0" with the plural unit.
        /// </summary>
        private void BuildDuration()
        {
            if (_durationProperty != null)
            {
                var sign = 0;
                
                // Only the two duration names reach this method. Any name other than
                // DurationInHour is therefore shown as days.
                var hour =  "DurationInHour".Equals(_durationProperty.Name, StringComparison.OrdinalIgnoreCase);
                double duration;
                
                if (_durationProperty.Value.HasValue)
                {
                    duration = Math.Abs(_durationProperty.Value.Value);
                }
                else
                {
                    duration = 0;
                }
                
                
                duration = Math.Round(duration, 2, MidpointRounding.AwayFromZero);

                // The comparison uses the rounded value. For example, 0.996 rounds to 1 and gets
                // the singular "HOUR", while 1.004 also becomes 1 and is singular.
                if (duration == 1)
                {
                    DurationUnit = hour ? Translator.Translate("21888", "Hour") : Translator.Translate("5933", "Day");
                }
                else
                {
                    DurationUnit = hour ? Translator.Translate("1723", "Hours") : Translator.Translate("1722", "Days");
                }
                
                // Upper-cased with the invariant culture, so the result does not depend on the
                // device language.
                DurationUnit = DurationUnit.ToUpperInvariant();

                // sign is always 0 here, so no minus sign is ever added.
                var signStr = (sign != 0) ? "-" : "";
                // The double is formatted with the current culture and no fixed decimals. 7.5
                // shows as "7.5", not "7.50", and a culture with a comma separator shows "7,5".
                Duration = $"{signStr}{duration}";
            }
        }

        /// <summary>
        /// All-day requests show only dates. Otherwise times are filled in too; in the all-day case
        /// StartTime and EndTime keep whatever they held before.
        /// </summary>
        private void BuildSpecificFields(DateTime? startDate, DateTime? endDate)
        {
            // Both branches fill the date fields the same way. Only the non-all-day branch also
            // writes the times.
            if (DateHelper.IsAllDay(startDate, endDate))
            {
                StartDate = DateHelper.DateOnlyFromDate(startDate);
                EndDate = DateHelper.DateOnlyFromDate(endDate);
            }
            else
            {
                StartDate =DateHelper.DateOnlyFromDate(startDate);
                EndDate = DateHelper.DateOnlyFromDate(endDate);
                StartTime = DateHelper.TimeOnlyFromDate(startDate);
                EndTime = DateHelper.TimeOnlyFromDate(endDate);
            }
        }
        
        public ICommand EditCommand
        {
            get => _editCommand;
            set
            {
                if (Equals(_editCommand, value)) return;
                
                _editCommand = value;
                
                OnPropertyChanged(nameof(EditCommand));
            }
        }

        /// <summary>
        /// Opens the edit screen for the current request in edit mode; the navigation task is not
        /// awaited.
        /// </summary>
        private void HandleEditCommand()
        {
            Analytics.SendEvent(AnalyticsScreenName, "EditTapped");
            // The parameter carries only the request id and the edit mode. The target view model
            // loads the request from that id.
            _navigationService.NavigateTo<INewTimeOffViewModel>(
                new RequestNavigationParameter(CurrentRequest.RequestId, CardMode.Edit));
        }
        #endregion
    }
}
