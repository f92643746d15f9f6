/*
 * Edits one hour line in a popup: Parameter hands in the line and its card, the line's dates,
 * times, duration, warranty and optional break flags are copied into bindable properties, and Done
 * writes them back through the work repository. The date, start time, end time and duration
 * setters call into each other, so changing one recomputes the others and the line's Quantity, and
 * the order in which Parameter assigns them matters. Whether the popup is editable depends on the
 * card's realization and read-only flags and, unless the local setting is on, on internet access.
 * Done and Delete both close the popup and broadcast "LineSaved", and a shared flag stops either
 * from running again while it is in progress.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows.Input;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources.Interfaces;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Synergy.Interfaces;
using Calvetro.FieldService.DataModels;
using Calvetro.FieldService.Models;
using Calvetro.FieldService.Repositories;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Calvetro.FieldService.ViewModels
{
    public class HourLineViewModel : BaseFieldServicePopupViewModel, IHourLineViewModel
    {
        /// <summary>
        /// Handles deleting and saving the line; both the save and the delete are awaited before
        /// the popup closes.
        /// </summary>
        private readonly IWorkRepository _workRepository;
        private readonly ISettings _settings;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Null until Parameter is set; the handlers and HandleReachability dereference it without
        /// checks.
        /// </summary>
        private HourLine _hourLine;
        private MainCard _mainCard;
        /// <summary>
        /// Taken from the parameter; when true, OnInitialized opens the hour type browser straight
        /// away.
        /// </summary>
        private bool _isNew;
        private TimeSpan _selectedDuration;
        private TimeSpan _startTimeValue;
        private TimeSpan _endTimeValue;
        private DateTime _dateValue;
        private HourLineParameter _parameter;
        /// <summary>
        /// Set by Done and Delete so a second tap while the first is awaiting is ignored; only a
        /// failed save clears it again.
        /// </summary>
        private bool _aboutToClose;
        private readonly IApplicationInfo _applicationInfo;

        /// <summary>
        /// The constructor receives no hour line or card, so Parameter has to be assigned before
        /// OnInitialized or any command runs.
        /// </summary>
        [SuppressMessage("Calvetro.MDP", "ATDM11012:Initialize MVVM properties before setter invocation.", Justification = "The initialization is done in HandleTap where the Parameter property is set")]
        public HourLineViewModel(IWorkRepository workRepository, INavigationService navigationService, ISettings settings, IApplicationInfo applicationInfo)
            : base(settings)
        {
            AnalyticsScreenName = "HourLine";
            SetTitle(Translator.Translate("1723", "Hours"));
            _workRepository = workRepository;
            _settings = settings;
            _navigationService = navigationService;

            ChangeHourTypeCommand = new Command(HandleChangeHourTypeCommand);
            ClearHourTypeCommand = new Command(HandleClearHourTypeCommand);
            DeleteCommand = new Command(HandleDeleteCommand);
            DoneCommand = new Command(HandleDoneCommand);
            SubtractHourCommand = new Command(HandleSubtractHour);
            AddHourCommand = new Command(HandleAddHour);
            _applicationInfo = applicationInfo;

            // Servers that report the "ZALREZO" module get the three break checkboxes, and the
            // popup gets the custom size (-1, 600), which OnInitialized applies again.
            if (_applicationInfo.ServerInfo.CSModules.Contains("ZALREZO"))
            {
                IsZALREZOBreakVissible = true;
                SetCustomSize(-1, 600);
            }
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            HandleReachability();

            IsLoading = true;
            // A new line starts with the hour type browser already open, so the type is chosen
            // first; IsLoading is set around this call only.
            if (_isNew)
            {
                HandleChangeHourTypeCommand(this);
            }
            IsLoading = false;

            if (IsZALREZOBreakVissible)
            {
                SetCustomSize(-1, 600);
            }
        }

        /// <summary>
        /// Reads _mainCard, _hourLine and Parameter, so it only works after Parameter has been set.
        /// With the "FieldServiceLocal" setting on, network state is ignored; otherwise having no
        /// internet turns off editing and hides Delete. Unlike the Parameter setter, this method
        /// hides Delete based on Parameter.IsNew and not on the line's New status flag.
        /// </summary>
        protected override void HandleReachability()
        {
            base.HandleReachability();

            if (_settings.GetBoolValue("FieldServiceLocal"))
            {
                IsEditable = !_mainCard.ActualRealization && !_mainCard.ReadOnly;
                IsDeleteButtonVisible = IsEditable && !_hourLine.IsMainLine && !Parameter.IsNew;
            }
            else
            {
                var noNetwork = Connectivity.NetworkAccess != NetworkAccess.Internet;
                if (noNetwork)
                {
                    IsEditable = false;
                    IsDeleteButtonVisible = false;
                }
                else
                {
                    IsEditable = !_mainCard.ActualRealization && !_mainCard.ReadOnly;
                    IsDeleteButtonVisible = IsEditable && !_hourLine.IsMainLine && !Parameter.IsNew;
                }
            }
        }

        public double EditableOpacity => IsEditable ? 1.0 : 0.6;

        /// <summary>
        /// A read-only popup draws its inputs on the "NeutralLight" application resource, which has
        /// to exist in Application.Current.Resources.
        /// </summary>
        public Color EditableBackgroundColor => IsEditable ? Color.Transparent : (Color) Application.Current.Resources["NeutralLight"];

        public bool IsReadOnly => !IsEditable;

        /// <summary>
        /// Done fills both grid columns when Delete is hidden and shares the row when Delete is
        /// shown.
        /// </summary>
        public int DoneButtonColumnSpan => IsDeleteButtonVisible ? 1 : 2;

        public TimeSpan SelectedDuration
        {
            get { return _selectedDuration; }
            // Both the editor and the +/- buttons feed this setter, and it keeps the line's
            // Quantity and end date in step with the chosen duration.
            set
            {
                if (TimeSpan.Equals(_selectedDuration, value))
                {
                    return;
                }

                // A zero, negative or sub-second duration is dropped without any change to the
                // line.
                if (value < TimeSpan.FromSeconds(1))
                {
                    return;
                }

                // Whole hours, then unpadded minutes: 1.5 h gives "1:30", 2 h 5 min gives "2:5",
                // and 26 h gives "26:0".
                DurationText = $"{Math.Truncate(value.TotalHours)}:{value.Minutes}";
                // At a day or more only the read-only text is shown. The backing field keeps its
                // old value, so the editor never holds such a span.
                if (value >= TimeSpan.FromDays(1))
                {
                    EditableDurationIsVisible = false;
                    ReadOnlyDurationIsVisible = true;
                }
                else
                {
                    EditableDurationIsVisible = true;
                    ReadOnlyDurationIsVisible = false;
                    _selectedDuration = value;
                    NotifyPropertyChanged(nameof(SelectedDuration));
                }

                // Quantity is written even for spans of a day or more, and the end date is then
                // moved to match. The true flag keeps UpdateFromDuration from calling this setter
                // again.
                _hourLine.Quantity = value.TotalHours;
                UpdateFromDuration(true);
            }
        }

        private string _pageTitle;
        public string PageTitle
        {
            get => _pageTitle;
            private set
            {
                if (string.Equals(_pageTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _pageTitle = value;
                NotifyPropertyChanged();
            }
        }

        public HourLineParameter Parameter
        {
            get { return _parameter; }
            // Both hourLine and mainCard have to be present before anything is loaded; otherwise
            // only the parameter itself is stored.
            set
            {
                if (Equals(_parameter, value))
                {
                    return; 
                }
                
                _parameter = value;
                NotifyPropertyChanged();
                
                if (value.hourLine != null && value.mainCard != null)
                {
                    _hourLine = value.hourLine;
                    _mainCard = value.mainCard;

                    _isNew = value.IsNew;
                    IsEditable = !_mainCard.ActualRealization && !_mainCard.ReadOnly;
                    
                    if (_hourLine != null)
                    {
                        if (_hourLine.Status.HasFlag(Status.New))
                        {
                            AnalyticsScreenName = "HourLineNew";
                        }

                        UpdateHourTypeValue();

                        // On the first load a line with the New status flag has no Delete button.
                        IsDeleteButtonVisible = IsEditable && !_hourLine.IsMainLine && !_hourLine.Status.HasFlag(Status.New);

                        // The order matters. DateValue first places the start day, StartTimeValue
                        // then measures the stored EndDate against the new start, and EndTimeValue
                        // re-applies the end time. When the end falls within a day after the
                        // start, Quantity is recomputed from the two dates here. The
                        // SelectedDuration line that follows then shows the stored Quantity.
                        DateValue = _hourLine.StartDate;
                        EndDateValue = _hourLine.EndDate;
                        StartTimeValue = _hourLine.StartDate.TimeOfDay;
                        EndTimeValue = _hourLine.EndDate.TimeOfDay;
                        SelectedDuration = TimeSpan.FromHours(_hourLine.Quantity);
                        WarrantyValue = _hourLine.Warranty;

                        if (IsZALREZOBreakVissible)
                        {
                            ZALREZOBreak1Value = _hourLine.ZALREZOBreak1Value;
                            ZALREZOBreak2Value = _hourLine.ZALREZOBreak2Value;
                            ZALREZOBreak3Value = _hourLine.ZALREZOBreak3Value;
                        }
                    }
                }
            }
        }

        private bool isEditable;
        public bool IsEditable
        {
            get => isEditable;
            // Also raises change notifications for the opacity, background and IsReadOnly
            // properties that are derived from this flag.
            set
            {
                if (isEditable == value)
                {
                    return; 
                }

                isEditable = value;
                NotifyPropertyChanged(nameof(EditableOpacity));
                NotifyPropertyChanged(nameof(EditableBackgroundColor));
                NotifyPropertyChanged(nameof(IsReadOnly));
                NotifyPropertyChanged(nameof(IsEditable));
            }
        }
        
        private bool isDeleteButtonVisible;
        public bool IsDeleteButtonVisible
        {
            get => isDeleteButtonVisible;
            // DoneButtonColumnSpan depends on this flag, so it is notified as well.
            set
            {
                if (isDeleteButtonVisible == value)
                {
                    return; 
                }

                isDeleteButtonVisible = value;
                NotifyPropertyChanged(nameof(DoneButtonColumnSpan));
                NotifyPropertyChanged(nameof(IsDeleteButtonVisible));
            }
        }

        public string HourTypeLabel => Translator.Translate("39247", "Hour type");

        public string DateLabel => Translator.Translate("8516", "Date");

        public string StartTimeLabel => Translator.Translate("1719", "Start time");

        public string EndTimeLabel => Translator.Translate("1721", "End time");

        public string HoursLabel => Translator.Translate("1723", "Hours");

        public string WarrantyLabel => Translator.Translate("11819", "Warranty");

        public string DoneLabel => Translator.Translate("31381", "Done");

        public string DeleteLabel => Translator.Translate("16636", "Delete");

        private bool _editableDurationIsVisible;
        public bool EditableDurationIsVisible
        {
            get => _editableDurationIsVisible;
            set
            {
                if (_editableDurationIsVisible == value)
                {
                    return; 
                }

                _editableDurationIsVisible = value;
                NotifyPropertyChanged();
            }
        }

        private bool _readOnlyDurationIsVisible;
        public bool ReadOnlyDurationIsVisible
        {
            get => _readOnlyDurationIsVisible;
            set
            {
                if (_readOnlyDurationIsVisible == value)
                {
                    return; 
                }

                _readOnlyDurationIsVisible = value;
                NotifyPropertyChanged();
            }
        }

        private string _hourTypeValue;
        public string HourTypeValue
        {
            get => _hourTypeValue;
            set
            {
                if (string.Equals(_hourTypeValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                _hourTypeValue = value;
                NotifyPropertyChanged();
            }
        }

        private string _durationText;
        public string DurationText
        {
            get => _durationText;
            set
            {
                if (string.Equals(_durationText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _durationText = value;
                NotifyPropertyChanged();
            }
        }

        public Stream BackSpaceIcon => SvgIconLoader.GetStream(CoreIcons.BackSpace);

        /// <summary>
        /// Keeps the start and end on the picked day. Picking a day while the start is 08:00 and
        /// the end is 17:00 gives 08:00 and 17:00 on that day. The end is always put on the picked
        /// day and Quantity is left unchanged.
        /// </summary>
        public DateTime DateValue
        {
            get { return _dateValue; }
            set
            {
                if (DateTime.Equals(_dateValue, value))
                {
                    return;
                }

                _dateValue = value;
                NotifyPropertyChanged(nameof(DateValue));
                
                // The raw value only shows for one notification and is then replaced by the picked
                // day plus the current start time.
                _dateValue = value.Date.AddTicks(_startTimeValue.Ticks);
                NotifyPropertyChanged(nameof(DateValue));
                EndDateValue = value.Date.AddTicks(_endTimeValue.Ticks);
            }
        }

        private DateTime _endDateValue;
        public DateTime EndDateValue
        {
            get { return _endDateValue; }
            set
            {
                if (DateTime.Equals(_endDateValue, value))
                {
                    return;
                }

                _endDateValue = value;
                NotifyPropertyChanged(nameof(EndDateValue));
            }
        }

        public TimeSpan StartTimeValue
        {
            get { return _startTimeValue; }
            set
            {
                if (TimeSpan.Equals(_startTimeValue, value))
                {
                    return;
                }

                _startTimeValue = value;
                NotifyPropertyChanged(nameof(StartTimeValue));
                
                // The span is measured against the end as it stands; the DateValue setter moves it
                // onto the start's day, so an end within a day after the new start keeps its own
                // day (a line past midnight). A start later than the end gives a negative span;
                // Quantity is then kept and the end moves to follow the new start.
                var endDateValue = EndDateValue;
                DateValue = DateValue.Date.AddTicks(_startTimeValue.Ticks);
                if (endDateValue > DateValue && endDateValue < DateValue.AddDays(1))
                {
                    EndDateValue = endDateValue;
                }
                // For example, a start moved from 09:00 to 18:00 with an 8 h Quantity and a 17:00
                // end leaves the end before the start. UpdateFromDuration then puts the end at
                // 02:00 the next day and keeps 8 h.
                var timeSpan = EndDateValue.Subtract(DateValue);
                if (timeSpan.TotalHours >= 0)
                {
                    _hourLine.Quantity = timeSpan.TotalHours;
                    SelectedDuration = timeSpan;
                }
                else
                {
                    UpdateFromDuration();
                }
            }
        }

        public TimeSpan EndTimeValue
        {
            get { return _endTimeValue; }
            // Changing the end time keeps the start fixed and recomputes the duration from the two
            // dates.
            set
            {
                if (TimeSpan.Equals(_endTimeValue, value))
                {
                    return;
                }

                _endTimeValue = value;
                NotifyPropertyChanged(nameof(EndTimeValue));

                // Rebuilt on the end's current day. If that falls before the start, it moves one
                // day later: a 22:00 start with the end set to 02:00 first gives -20 h, then 4 h
                // on the next day.
                EndDateValue = EndDateValue.Date.AddTicks(_endTimeValue.Ticks);
                var timeSpan = EndDateValue.Subtract(DateValue);
                // Quantity holds the raw span at first, which can be negative; SelectedDuration's
                // setter writes it again when it takes the new span.
                _hourLine.Quantity = timeSpan.TotalHours;

                if (timeSpan.TotalHours < 0)
                {
                    EndDateValue = EndDateValue.Date.AddDays(1).AddTicks(_endTimeValue.Ticks);
                    timeSpan = EndDateValue.Subtract(DateValue);
                    SelectedDuration = timeSpan;
                }
                else
                {
                    SelectedDuration = timeSpan; 
                }
            }
        }

        private bool _warrantyValue;
        public bool WarrantyValue
        {
            get { return _warrantyValue; }
            set
            {
                if (_warrantyValue == value)
                {
                    return; 
                }

                _warrantyValue = value;
                NotifyPropertyChanged(nameof(WarrantyValue));
            }
        }

        /// <summary>
        /// Switched on only in the constructor, when the server reports the "ZALREZO" module. It
        /// controls whether the break flags are loaded from the line and written back to it.
        /// </summary>
        private bool _isZALREZOBreakVissible;
        public bool IsZALREZOBreakVissible
        {
            get { return _isZALREZOBreakVissible; }
            set
            {
                if (_isZALREZOBreakVissible == value)
                {
                    return;
                }

                _isZALREZOBreakVissible = value;
                NotifyPropertyChanged(nameof(IsZALREZOBreakVissible));
            }
        }

        private bool _zalrezoBreak1Value;
        public bool ZALREZOBreak1Value
        {
            get { return _zalrezoBreak1Value; }
            set
            {
                if (_zalrezoBreak1Value == value)
                {
                    return;
                }

                _zalrezoBreak1Value = value;
                NotifyPropertyChanged(nameof(ZALREZOBreak1Value));
            }
        }

        private bool _zalrezoBreak2Value;
        public bool ZALREZOBreak2Value
        {
            get { return _zalrezoBreak2Value; }
            set
            {
                if (_zalrezoBreak2Value == value)
                {
                    return;
                }

                _zalrezoBreak2Value = value;
                NotifyPropertyChanged(nameof(ZALREZOBreak2Value));
            }
        }

        private bool _zalrezoBreak3Value;
        public bool ZALREZOBreak3Value
        {
            get { return _zalrezoBreak3Value; }
            set
            {
                if (_zalrezoBreak3Value == value)
                {
                    return;
                }

                _zalrezoBreak3Value = value;
                NotifyPropertyChanged(nameof(ZALREZOBreak3Value));
            }
        }

        public string ZALREZOBreak1Label => Translator.Translate("219725", "Break 1");

        public string ZALREZOBreak2Label => Translator.Translate("219726", "Break 2");

        public string ZALREZOBreak3Label => Translator.Translate("219727", "Break 3");

        public ICommand ChangeHourTypeCommand { get; }

        public ICommand ClearHourTypeCommand { get; }

        public ICommand DeleteCommand { get; }

        public ICommand DoneCommand { get; }

        public ICommand AddHourCommand { get; }

        public ICommand SubtractHourCommand { get; }
        
        /// <summary>
        /// Adds a whole hour to Quantity; the end date and end time then move by an hour from the
        /// unchanged start.
        /// </summary>
        public void HandleAddHour()
        {
            _hourLine.Quantity++;
            UpdateFromDuration();
        }

        /// <summary>
        /// The end is placed at the start plus Quantity hours: a 08:00 start with Quantity 9.5
        /// gives 17:30. Setting EndTimeValue afterwards reruns its setter, which finds the same
        /// span, so the values settle. SelectedDuration passes true so it is not set again from
        /// here.
        /// </summary>
        private void UpdateFromDuration(bool fromSelectedDuration = false)
        {
            if (!fromSelectedDuration)
            {
                SelectedDuration = TimeSpan.FromHours(_hourLine.Quantity);
            }
            EndDateValue = DateValue.Add(TimeSpan.FromHours(_hourLine.Quantity));
            EndTimeValue = EndDateValue.TimeOfDay;
        }

        public void HandleSubtractHour()
        {
            // Quantity never drops below one hour this way: at 1.5 the button does nothing, and it
            // never reaches 0.5.
            if (_hourLine.Quantity <= 1)
            {
                return;
            }
            
            _hourLine.Quantity--;
            UpdateFromDuration();
        }

        /// <summary>
        /// Once the delete starts, _aboutToClose is never cleared, so neither Done nor Delete can
        /// run again on this popup.
        /// </summary>
        private async void HandleDeleteCommand()
        {
            if (_aboutToClose)
            {
                return;
            }

            _aboutToClose = true;

            IsLoading = true;
            await _workRepository.DeleteHourLine(_hourLine);
            await Close(true);
            // Sent after the popup has closed, so other screens that listen for "LineSaved" can
            // reload their lines.
            MessagingCenter.Instance.Send<BasePopupViewModel>(this, "LineSaved");
        }

        /// <summary>
        /// Clears the item on the line only and does not save. With the code emptied,
        /// UpdateHourTypeValue shows an empty string.
        /// </summary>
        private void HandleClearHourTypeCommand()
        {
            if(_hourLine != null)
            {
                _hourLine.ItemId = null;
                _hourLine.ItemCode = string.Empty;
                _hourLine.ItemDescription = string.Empty;
            }

            UpdateHourTypeValue();
        }

        /// <summary>
        /// Copies the edited values onto the line and saves it. The popup stays open if the save
        /// fails.
        /// </summary>
        private async void HandleDoneCommand()
        {
            if (_aboutToClose)
            {
                return;
            }

            _aboutToClose = true;
            IsLoading = true;
            AnalyticsCore.SendEvent(AnalyticsScreenName, "SaveHourLine");
            
            LoadingText = Translator.Translate("10217", "Saving");

            _hourLine.Warranty = WarrantyValue;

            // StartDate is first set to the date only and then overwritten with the full start, so
            // StartDate and EndDate end up holding the same timestamps as StartTime and EndTime.
            _hourLine.StartDate = DateValue.Date;
            _hourLine.StartTime = DateValue;
            _hourLine.EndTime = EndDateValue;
            _hourLine.StartDate = _hourLine.StartTime;
            _hourLine.EndDate = _hourLine.EndTime;
            _hourLine.Description = _hourLine.ItemDescription;
            
            // The break flags are only copied when they are shown, so lines on other servers keep
            // whatever values they already hold.
            if (IsZALREZOBreakVissible)
            {
                _hourLine.ZALREZOBreak1Value = ZALREZOBreak1Value;
                _hourLine.ZALREZOBreak2Value = ZALREZOBreak2Value;
                _hourLine.ZALREZOBreak3Value = ZALREZOBreak3Value;
            }

            var updateHourLineResult = await _workRepository.UpdateHourLine(_hourLine);

            if (updateHourLineResult.Type == RepositoryResultType.Ok)
            {
                await Close(true);
                MessagingCenter.Instance.Send<BasePopupViewModel>(this, "LineSaved");
            }
            else
            {
                // On failure, loading and the close flag are reset so the user can correct the
                // line and tap Done again.
                IsLoading = false;
                _aboutToClose = false;

                if (updateHourLineResult.Type == RepositoryResultType.WithError)
                {
                    // Authentication failures go to the shared exception handler; any other error
                    // shows its message in a dialog.
                    if (updateHourLineResult.Exception is CalvetroAuthenticationException ex)
                    {
                        await Utilities.HandleException(ex);
                    }
                    else
                    {
                        await Utilities.ShowMessage(Translator.TranslateToDo("Error saving hour line"), updateHourLineResult.Exception.Message);
                    }
                }
                else
                {
                    await Utilities.ShowMessage(Translator.TranslateToDo("Error saving hour line"), updateHourLineResult.Exception.Message);
                }
            }
        }

        private void HandleChangeHourTypeCommand(object obj)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "HourTypeTapped");
            // Resolves the browser from the container and subscribes to its selection event, then
            // opens it as a popup with the card's division as its parameter.
            var hourTypeBrowserVm = IoC.Container.Resolve<IHourTypeBrowserViewModel>() as HourTypeBrowserViewModel;
            hourTypeBrowserVm.HourTypeSelected += HourTypeSelected;
            _navigationService.ShowPopUp<IHourTypeBrowserViewModel>(hourTypeBrowserVm, Parameter.mainCard.Division, true);
        }

        private void HourTypeSelected(object sender, BrowserRow e)
        {
            // The row's Value has to be Guid text, since new Guid(string) throws on any other
            // format. The line is changed in memory only and is not saved until Done.
            _hourLine.ItemId = new Guid(e.Value);
            _hourLine.ItemCode = e.DisplayValue;
            _hourLine.ItemDescription = e.DisplayDescription;

            UpdateHourTypeValue();
        }

        private void UpdateHourTypeValue()
        {
            // Shows "code - description" when the line has an item code, for example "WORK -
            // Regular hours", and an empty string when it has none.
            HourTypeValue = !string.IsNullOrEmpty(_hourLine.ItemCode) ? $"{_hourLine.ItemCode} - {_hourLine.ItemDescription}" : string.Empty;
        }
    }
}
