/*
 * Backs the card for creating or editing a time-off request. The OnPrepareProperties override
 * sorts the request's properties: description, start date, end date and duration go to dedicated
 * fields, account and project number are held back unless mandatory, and the rest are filtered
 * into the returned list. Edits to either date cell run UpdateDuration. UpdateDuration fills in
 * missing dates, keeps the end from falling before the start and, when the duration is read-only,
 * asks the time-off repository for it. The all-day toggle resets the time parts to today's
 * midnight and hides the time pickers. Save and cancel commands are built in the constructor, and
 * cancel only navigates back.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Windows.Input;
using CyveTix.Synergy.Controls.Controls.CellModels;
using CyveTix.Synergy.Controls.CellModels;
using CyveTix.Synergy.Interfaces;
using CyveTix.App.Helpers;
using CyveTix.App.Constants;
using TorveDor.Request.Repositories;
using CyveTix.App.Models;
using TorveDor.Request.Models;
using CyveTix.Synergy.DataModels;
using CyveTix.App.Controls.ViewModels;
using TorveDor.Request.ViewModels;
using TorveDor.Request.Helpers;
using TorveDor.Request.Controls.ViewModels;
using TorveDor.Absence.Helpers;
using TorveDor.Absence.Repositories;
using TorveDor.Absence.Models;
using CyveTix.App.Interfaces;
using CyveTix.Exceptions;

namespace TorveDor.Absence.ViewModels
{
    public class NewTimeOffViewModel: BaseRequestViewModel, INewTimeOffViewModel
    {
        #region Private Fields
        /// <summary>
        /// The start and end properties hold the date part, and each one's RelatedProperty holds
        /// the time part, which GetTimeFromProperty reads. They stay null until OnPrepareProperties
        /// finds them, so every method that uses them checks for null first.
        /// </summary>
        private RequestProperty<DateTime?> _startDate;
        private RequestProperty<DateTime?> _endDate;
        /// <summary>
        /// Either DurationInHour or DurationInDay, whichever is seen last. UpdateDuration writes
        /// the repository's duration into it with its sign flipped.
        /// </summary>
        private RequestProperty<double?> _durationProperty;

        private readonly ITimeOffRepository _timeOffRepository;

        bool _isAllDayVisible;
        bool _allDay;
        string _durationLabel;
        TextCellModel _descriptionField;
        DateTimeCellModel _startDateField;
        DateTimeCellModel _endDateField;
        bool _isDurationCalculated;
        bool _isDurationManual;
        IconLabelButtonViewModel _cancelButton;
        ICommand _saveCommand;
        ICommand _cancelCommand;
        #endregion

        #region Public Properties
        /// <summary>
        /// AllDayCommand's handler depends on this flag, so its change is raised too. The getter
        /// then hands bindings a fresh command.
        /// </summary>
        public bool IsAllDayVisible { 
            get
            {
                return _isAllDayVisible;
            }
            set
            {
                if (_isAllDayVisible == value) { return; }
                _isAllDayVisible = value;
                OnPropertyChanged(nameof(AllDayCommand));
                OnPropertyChanged(nameof(IsAllDayVisible));
            }
        }
        public string AllDayLabel => Translator.Translate("39697", "All day");
        /// <summary>
        /// Turning all-day on runs SetToAllDay, which overwrites both time parts and recalculates
        /// the duration. Turning it off only shows the time pickers again and leaves the stored
        /// times as they are.
        /// </summary>
        public bool AllDay
        {
            get
            {
                return _allDay;
            }
            set
            {
                if (_allDay != value)
                {
                    _allDay = value;
                    OnPropertyChanged(nameof(AllDayCommand));
                    OnPropertyChanged(nameof(AllDay));

                    // Sends 1 when all-day is switched on and 0 when it is switched off.
                    Analytics.SendEvent(AnalyticsScreenName, "AllDayChanged", null, value ? 1 : 0);

                    if (value)
                    {
                        SetToAllDay();
                    }

                    UpdateViewForAllDay();
                }
            }
        }
        public string DurationLabel
        {
            get
            {
                return _durationLabel;
            }
            set
            {
                if (string.Equals(_durationLabel, value)) { return;}
                _durationLabel = value;
                OnPropertyChanged(nameof(DurationLabel));
            }
        }
        public TextCellModel DescriptionField
        {
            get
            {
                return _descriptionField;
            }
            set
            {
                if (Equals(_descriptionField, value)) { return; }
                _descriptionField = value;
                OnPropertyChanged(nameof(DescriptionField));
            }
        }
        public DateTimeCellModel StartDateField
        {
            get
            {
                return _startDateField;
            }
            set
            {
                if (Equals(_startDateField, value)) { return; }
                _startDateField = value;
                OnPropertyChanged(nameof(StartDateField));
            }
        }
        public DateTimeCellModel EndDateField
        {
            get
            {
                return _endDateField;
            }
            set
            {
                if (Equals(_endDateField, value)) { return; }
                _endDateField = value;
                OnPropertyChanged(nameof(EndDateField));
            }
        }
        /// <summary>
        /// Set in OnPrepareProperties as the opposite of IsDurationManual, taken from the duration
        /// property's read-only flag. Both stay false when the request has no duration property.
        /// </summary>
        public bool IsDurationCalculated 
        {
            get
            {
                return _isDurationCalculated;
            }
            set
            {
                if (_isDurationCalculated == value) { return;}
                
                _isDurationCalculated = value;
                OnPropertyChanged(nameof(IsDurationCalculated));
            }
        }
        public bool IsDurationManual {
            get
            {
                return _isDurationManual;
            }
            set
            {
                if (_isDurationManual == value) { return; }

                _isDurationManual = value;
                OnPropertyChanged(nameof(IsDurationManual));
            }
        }
        public IconLabelButtonViewModel CancelButton 
        {
            get 
            {
                return _cancelButton;
            }
            set
            {
                if (Equals(_cancelButton, value)) { return; }
                _cancelButton = value;
                OnPropertyChanged(nameof(CancelButton));
            }
        }
        public ICommand SaveCommand
        {
            get
            {
                return _saveCommand;
            }
            set
            {
                if (Equals(_saveCommand, value)) { return; }
                _saveCommand = value;
                OnPropertyChanged(nameof(SaveCommand));
            }
        }
        void HandleSaveCommand() { 
            DoSave();
        }
        /// <summary>
        /// Each read creates a new Command. The handler ignores taps while the toggle is hidden.
        /// </summary>
        public ICommand AllDayCommand
        {
            get
            {
                return new Command(HandleAllDayCommand);
            }
        }
        void HandleAllDayCommand() {
            if (IsAllDayVisible)
            {
                AllDay = !AllDay;    
            }       
        }
        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand;
            }
            set
            {
                if (Equals(_cancelCommand, value)) { return; }
                _cancelCommand = value;
                OnPropertyChanged(nameof(CancelCommand));
            }
        }
        /// <summary>
        /// Leaves the card without saving; nothing is written back to the request here.
        /// </summary>
        async void HandleCancelCommand() {
            await _navigationService.GoBack();
        }
        #endregion

        #region Constructors
        /// <summary>
        /// The commands are assigned before CancelButton and the title-bar save button are built,
        /// because both capture the command instance at construction time. Building them in the
        /// other order would bind null commands.
        /// </summary>
        public NewTimeOffViewModel(IRequestRepository requestRepository, IApplicationInfo applicationInfo, INavigationService navigationService, ITimeOffRepository timeOffRepository, IMediaHandler mediaHandler) : base(navigationService, requestRepository, mediaHandler)
        {
            Mode = CardMode.Edit;
            IsNavigationBarVisible = false;
            IsLoading = true;

            _timeOffRepository = timeOffRepository;

            AttachmentBar = new AttachmentBarViewModel(applicationInfo, requestRepository, navigationService, mediaHandler);

            SaveCommand = new Command(HandleSaveCommand);
            CancelCommand = new Command(HandleCancelCommand);

            CancelButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Cancel), Translator.Translate("1021", "cancel"), false) { Command = CancelCommand };

            Titlebar.ShowSeparator = true;
            Titlebar.AddRightButton(SvgIconLoader.GetStream(CoreIcons.OK), Translator.Translate("24522", "save"), SaveCommand);
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// The analytics screen name depends on whether the request is new. It is also passed to
        /// ProcessFlow when one exists.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            if (CurrentRequest.IsNew) {
                AnalyticsScreenName = "NewTimeOffCard";
            }
            else {
                AnalyticsScreenName = "EditTimeOffCard";
            }

            ProcessFlow?.SetAnalyticsScreenName(AnalyticsScreenName);
        }
        /// <summary>
        /// Names are matched case-insensitively. Worked example for a new request with Description,
        /// StartDate, EndDate, an editable DurationInHour, a mandatory AccountID, an optional
        /// ProjectNumber and an optional Comment: the first three become fields and Comment is
        /// dropped. DurationInHour, then AccountID, are inserted at the front, and ProjectNumber is
        /// skipped. The result is [AccountID, DurationInHour].
        /// </summary>
        protected override List<IRequestProperty> OnPrepareProperties(List<IRequestProperty> properties)
        {
            List<IRequestProperty> filteredProperties = new List<IRequestProperty>();
            IRequestProperty accountProperty = null, projectNumberProperty = null;

            foreach (IRequestProperty prop in properties)
            {
                if ("Description".Equals(prop.Name, StringComparison.OrdinalIgnoreCase))
                {
                    RequestProperty<string> descProp = (RequestProperty<string>)prop;
                    DescriptionField = new TextCellModel(descProp); ;
                }
                else if ("DurationInHour".Equals(prop.Name, StringComparison.OrdinalIgnoreCase) || "DurationInDay".Equals(prop.Name, StringComparison.OrdinalIgnoreCase))
                {
                    // The cast assumes the property is typed double?. Read-only means the server
                    // calculates the duration, so it is shown as a label instead of an editable
                    // property.
                    _durationProperty = (RequestProperty<double?>)prop;
                    IsDurationCalculated = _durationProperty.IsReadOnly;
                    IsDurationManual = !IsDurationCalculated;
                }
                else if (!"ResourceID".Equals(prop.Name, StringComparison.OrdinalIgnoreCase))
                {
                    //Default or hidden properties are not shown in UI
                    if ("StartDate".Equals(prop.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        _startDate = (RequestProperty<DateTime?>)prop;
                        StartDateField = new DateTimeCellModel(_startDate);
                        StartDateField.ValueChanged += OnValueChanged;
                    }
                    else if ("EndDate".Equals(prop.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        _endDate = (RequestProperty<DateTime?>)prop;
                        EndDateField = new DateTimeCellModel(_endDate);
                        EndDateField.ValueChanged += OnValueChanged;
                    }
                    else if ("AccountID".Equals(prop.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        accountProperty = prop;
                    }
                    else if ("ProjectNumber".Equals(prop.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        projectNumberProperty = prop;
                    }
                    else if (!CurrentRequest.IsNew || prop.IsMandatory)
                    {
                        //this is an existing request or a mandatory property - show it in UI
                        filteredProperties.Add(prop);
                    }
                }
            }
            //the description field falls back to the request's description
            if (DescriptionField == null && CurrentRequest.Description != null)
            {
                DescriptionField = new TextCellModel(CurrentRequest.Description);
            }
            //DurationInHour/Day is shown when it is editable
            if (_durationProperty != null && IsDurationManual)
            {
                // Each insert goes to index 0, so the final order is ProjectNumber, AccountID,
                // duration, then the remaining properties.
                filteredProperties.Insert(0, _durationProperty);
            }

            if (accountProperty != null && accountProperty.IsMandatory)
            {
                filteredProperties.Insert(0, accountProperty);
            }
            if (projectNumberProperty != null && projectNumberProperty.IsMandatory)
            {
                filteredProperties.Insert(0, projectNumberProperty);
            }

            // CheckAllDay runs before UpdateDuration so that AllDay is already known when
            // UpdateDuration refreshes the cells. If AllDay becomes true, SetToAllDay also runs
            // UpdateDuration on its own.
            CheckAllDay();

            UpdateDuration();

            return filteredProperties;
        }
        /// <summary>
        /// Empty override: nothing happens on redraw, and the base implementation is not invoked.
        /// </summary>
        protected override void OnRedrawScreen()
        {

        }
        /// <summary>
        /// Only new requests get the "Schedule New Time Off" title. Existing ones keep whatever
        /// title the base class sets.
        /// </summary>
        protected override void OnScreenRedrawn()
        {
            base.OnScreenRedrawn();
            if (CurrentRequest.IsNew)
            {
                Titlebar.Title = Translator.Translate("37358", "Schedule New Time Off");
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Both date cells share this handler, so a change to either date recalculates the
        /// duration.
        /// </summary>
        void OnValueChanged(object sender, EventArgs eventArgs)
        {
            UpdateDuration();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The toggle is offered only when both date properties exist and at least one has a time
        /// part. The initial AllDay state comes from RequestDateHelper.IsAllDay.
        /// </summary>
        void CheckAllDay() {
            if (_startDate == null || _endDate == null || (_startDate.RelatedProperty == null && _endDate.RelatedProperty == null))
            {
                IsAllDayVisible = false;
            }
            else {
                IsAllDayVisible = true;
                AllDay = RequestDateHelper.IsAllDay(_startDate, _endDate);
                UpdateViewForAllDay();
            }
        }
        /// <summary>
        /// Hides the time picker and its separator on both cells while all-day is on, and shows
        /// them again when it is off.
        /// </summary>
        void UpdateViewForAllDay() {

            if (StartDateField != null) {
                StartDateField.TimeVisible = !AllDay;
                StartDateField.SeparatorVisible = !AllDay;
            }

            if (EndDateField != null) { 
                EndDateField.TimeVisible = !AllDay;
                EndDateField.SeparatorVisible = !AllDay;
            }
        }
        /// <summary>
        /// This is async void, so the AllDay setter, the value-changed handler and
        /// OnPrepareProperties do not wait for it. The repository result arrives later and updates
        /// DurationLabel then.
        /// </summary>
        async void UpdateDuration()
        {
            if (_startDate != null && _endDate != null)
            {
                var currentValue = _startDate.Value;
                // A missing start date defaults to today, and its cell is refreshed so it shows
                // that default.
                if (currentValue == null)
                {
                    _startDate.Value = DateTime.Today;
                    if (StartDateField != null)
                    {
                        StartDateField.SetData(_startDate, !AllDay);
                    }
                }

                bool changed = false;
                currentValue = _endDate.Value;
                // A missing end date copies the start date; changed marks that the end cell needs
                // a refresh.
                if (currentValue == null)
                {
                    _endDate.Value = _startDate.Value;
                    changed = true;
                }

                DateTime? startDateTime = RequestDateHelper.DateTimeFromRequestProperty(_startDate);
                DateTime? endDateTime = RequestDateHelper.DateTimeFromRequestProperty(_endDate);

                // Start and end are compared as combined date-times. Example: start 10 May 14:00
                // and end 9 May 09:00 makes the end date 10 May and the end time 14:00. An end
                // equal to the start is left alone.
                if (startDateTime != null && endDateTime != null)
                {
                    DateTime startDate = (DateTime)startDateTime;
                    if (startDate.CompareTo(endDateTime) > 0) {
                        _endDate.Value = _startDate.Value;
                        // The time is copied only when both dates have a time part. Otherwise only
                        // the date is moved.
                        if (_startDate.RelatedProperty != null && _endDate.RelatedProperty != null) {
                            ((RequestProperty<DateTime?>)_endDate.RelatedProperty).Value = GetTimeFromProperty(_startDate);
                        }
                        changed = true;
                    }
                }

                if (changed && EndDateField != null)
                {
                    EndDateField.SetData(_endDate, !AllDay);
                }

                // When the duration is manual it is never recalculated here, and the label is not
                // touched.
                if (IsDurationCalculated)
                {
                    try
                    {
                        // Date and time are sent separately. Any missing part falls back to
                        // DateTime.Today.
                        TimeOffDuration tod = await _timeOffRepository.GetTimeOffDuration(GetDateFromProperty(_startDate), GetDateFromProperty(_endDate), GetTimeFromProperty(_startDate), GetTimeFromProperty(_endDate));
                        if (tod != null)
                        {
                            // The label reads as the translated word "duration", then the amount,
                            // then the repository's DaysHours text, for example "duration: 8
                            // hours". The property receives the negated amount, so 8 is stored as
                            // -8.
                            DurationLabel = $"{Translator.Translate("5910", "duration")}: {tod.Duration} {tod.DaysHours}";
                            _durationProperty.Value = tod.Duration * -1;
                        }
                    }
                    catch (CalvetroAuthenticationException ae)
                    {
                        await Utilities.HandleAuthenticationException(ae);
                    }
                    catch (Exception e)
                    {
                        await Utilities.HandleException(e, null);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the value of the time part stored in RelatedProperty. If there is no related
        /// property, or it has no value, it returns DateTime.Today, which is midnight of the
        /// current day.
        /// </summary>
        DateTime GetTimeFromProperty(RequestProperty<DateTime?> prop)
        {
            var relatedProp = (RequestProperty<DateTime?>)prop.RelatedProperty;
            if (relatedProp != null)
            {
                if (relatedProp.Value.HasValue)
                {
                    return relatedProp.Value.Value;
                }
            }

            return DateTime.Today;
        }
        /// <summary>
        /// A null property or an empty value yields DateTime.Today.
        /// </summary>
        DateTime GetDateFromProperty(RequestProperty<DateTime?> prop)
        {
            if (prop != null) { 
                if (prop.Value.HasValue)
                {
                    return prop.Value.Value;
                }
            }

            return DateTime.Today;
        }
        /// <summary>
        /// The time parts are set to DateTime.Today, which is midnight, and the date parts are left
        /// unchanged. Both cells are then refreshed and the duration is recalculated for the new
        /// all-day range.
        /// </summary>
        void SetToAllDay() {
            if (StartDateField != null) {
                if (_startDate?.RelatedProperty != null) { 
                    ((RequestProperty<DateTime?>)_startDate.RelatedProperty).Value = DateTime.Today;
                }
                
                StartDateField.SetData(_startDate, true);
            }

            if (EndDateField != null) {
                if (_endDate?.RelatedProperty != null) {
                    ((RequestProperty<DateTime?>)_endDate.RelatedProperty).Value = DateTime.Today;
                }            
                
                EndDateField.SetData(_endDate, true);
            }

            UpdateDuration();
        }
        #endregion
    }
}
