using System;
using System.IO;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.Synergy.Controls.Controls.CellViews;
using CyveTix.Synergy.DataModels;
using Xamarin.Forms;

namespace CyveTix.Synergy.Controls.Controls.CellModels
{
    /// <summary>
    /// Date and time pickers for a date property and its related time property (or a time
    /// property alone); every pick is written straight back and raises ValueChanged.
    /// </summary>
    public class DateTimeCellModel : BaseEntityCellModel<DateTimeCell>
    {
        private EntityProperty<DateTime?> _dateProperty;
        private EntityProperty<DateTime?> _timeProperty;
        private DateTime? _dateValue;
        private TimeSpan? _timeValue;
        private bool _dateVisible;
        private bool _timeVisible;
        private bool _separatorVisible;

        public event EventHandler ValueChanged;

        public DateTimeCellModel(IEntityProperty property) : base(property, null)
        {
            IsEnabled = !property.HasNoRights && !property.IsReadOnly;
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(IsEnabled))
                    UpdateButtons();
            };
            TodayCommand = new Command(() => DateValue = DateTime.Today);
            ClearDateCommand = new Command(() => DateValue = null);
            ClearTimeCommand = new Command(() => TimeValue = null);
            SetData(property, true);
        }

        /// <summary>
        /// Binds the cell to a property again and rereads its values; the time part is shown only
        /// when timeVisible is set and there is a time to edit.
        /// </summary>
        public void SetData(IEntityProperty property, bool timeVisible)
        {
            Property = property as EntityProperty;
            if (property.DataType == DataType.Time)
            {
                _dateProperty = null;
                _timeProperty = property as EntityProperty<DateTime?>;
            }
            else
            {
                _dateProperty = property as EntityProperty<DateTime?>;
                _timeProperty = property.RelatedProperty?.DataType == DataType.Time ? property.RelatedProperty as EntityProperty<DateTime?> : null;
            }
            DateVisible = _dateProperty != null;
            TimeVisible = timeVisible && _timeProperty != null;
            SeparatorVisible = DateVisible && TimeVisible;
            Refresh();
        }

        public ICommand TodayCommand { get; }
        public ICommand ClearDateCommand { get; }
        public ICommand ClearTimeCommand { get; }

        public Stream BackSpaceIcon => SvgIconLoader.GetStream(CoreIcons.BackSpace);

        /// <summary>
        /// Today's day of the month, drawn on the today button.
        /// </summary>
        public string DayString => DateTime.Today.Day.ToString();

        public DateTime? DateValue
        {
            get => _dateValue;
            set
            {
                var date = value?.Date;
                if (_dateValue == date)
                    return;
                _dateValue = date;
                OnPropertyChanged();
                UpdateButtons();
                if (_dateProperty == null)
                    return;
                _dateProperty.Value = date;
                RaiseValueChanged();
            }
        }

        /// <summary>
        /// The time is stored on the date picked, or on today when there is none.
        /// </summary>
        public TimeSpan? TimeValue
        {
            get => _timeValue;
            set
            {
                if (_timeValue == value)
                    return;
                _timeValue = value;
                OnPropertyChanged();
                UpdateButtons();
                if (_timeProperty == null)
                    return;
                _timeProperty.Value = value.HasValue ? (_dateValue ?? DateTime.Today).Date + value.Value : (DateTime?)null;
                RaiseValueChanged();
            }
        }

        public bool DateVisible
        {
            get => _dateVisible;
            set
            {
                if (_dateVisible == value)
                    return;
                _dateVisible = value;
                OnPropertyChanged();
                UpdateButtons();
            }
        }

        public bool TimeVisible
        {
            get => _timeVisible;
            set
            {
                if (_timeVisible == value)
                    return;
                _timeVisible = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Column2Width));
                UpdateButtons();
            }
        }

        public bool SeparatorVisible
        {
            get => _separatorVisible;
            set
            {
                if (_separatorVisible == value)
                    return;
                _separatorVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The time column takes no room while the time is hidden.
        /// </summary>
        public GridLength Column2Width => TimeVisible ? GridLength.Star : new GridLength(0);

        public bool IsTodayVisible => IsEnabled && DateVisible;
        // Like the browser cell's clear button: only for an editable, optional field with a value.
        public bool IsClearDateVisible => IsEnabled && !IsMandatory && DateVisible && DateValue != null;
        public bool IsTimeOptionsVisible => IsEnabled && !IsMandatory && TimeVisible && TimeValue != null;

        private void UpdateButtons()
        {
            OnPropertyChanged(nameof(IsTodayVisible));
            OnPropertyChanged(nameof(IsClearDateVisible));
            OnPropertyChanged(nameof(IsTimeOptionsVisible));
        }

        private void RaiseValueChanged()
        {
            ValueChanged?.Invoke(this, EventArgs.Empty);
            OnValueChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shows the properties' values without writing them back.
        /// </summary>
        public override void Refresh()
        {
            Caption = Property?.Caption;
            _dateValue = _dateProperty?.Value?.Date;
            _timeValue = _timeProperty?.Value?.TimeOfDay;
            OnPropertyChanged(nameof(DateValue));
            OnPropertyChanged(nameof(TimeValue));
            UpdateButtons();
        }
    }
}
