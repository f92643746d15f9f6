/*
 * Represents one selectable entry of a sign list. The constructor formats the item's start and end
 * times, an optional very short date and a colour from the item's hex value, and preselects the
 * entry when item.IsMe is true. Tapping the container runs ContainerCommand, which toggles
 * IsSelected. Every real change of IsSelected raises a property notification and then ItemChecked.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Calvetro.FieldService.Controls.Cells;
using Calvetro.FieldService.Models;
using Xamarin.Forms;

namespace Calvetro.FieldService.Controls.CellModels
{
    public class SignListCellModel : BaseCellModel<SignListSmallCell>
    {
        private bool _isSelected;
        private SignListItem _item;
        private string _startTime;
        private string _endTime;
        private Color _requestColor;
        private string _smallDate;

        [ExcludeFromCodeCoverage]
        public SignListCellModel(SignListItem item, bool showDateInCell)
        {
            // ContainerCommand is get-only, so the constructor is the only place it can be
            // assigned.
            ContainerCommand = new Command(HandleContainerCommand);

            Item = item;
            // With showDateInCell false the date becomes the empty string, not null.
            SmallDate = showDateInCell ? DateHelper.VeryShortDateFromDate(item.StartDate) : string.Empty;

            StartTime = DateHelper.TimeOnlyFromDate(item.StartDate);
            EndTime = DateHelper.TimeOnlyFromDate(item.EndDate);
            RequestColor = Utilities.GetHexColor(item.RequestColor);
            
            // No handler can be attached to ItemChecked while the constructor runs, so this
            // preselection reaches no listener. Listeners that attach later learn the starting
            // state only by reading IsSelected.
            IsSelected = item.IsMe;
        }

        public event EventHandler ItemChecked;

        public ICommand ContainerCommand { get; }

        [ExcludeFromCodeCoverage]
        private void HandleContainerCommand()
        {
            // The toggle goes through the property rather than the field, so the notification and
            // ItemChecked still fire.
            IsSelected = !_isSelected;
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                OnPropertyChanged();
                // This fires after OnPropertyChanged, so handlers already see the new value. The
                // event args are null, and only the sender identifies which entry changed.
                ItemChecked?.Invoke(this, null);
            }
        }

        public SignListItem Item
        {
            get => _item;
            set
            {
                if (Equals(_item, value)) return;
                _item = value;
                OnPropertyChanged();
            }
        }

        public string StartTime
        {
            get => _startTime;
            set
            {
                if (string.Equals(_startTime, value, StringComparison.Ordinal)) return;
                _startTime = value;
                OnPropertyChanged();
            }
        }

        public string EndTime
        {
            get => _endTime;
            set
            {
                if (string.Equals(_endTime, value, StringComparison.Ordinal)) return;
                _endTime = value;
                OnPropertyChanged();
            }
        }

        public Color RequestColor
        {
            get => _requestColor;
            set
            {
                // Color is a struct, so this compares values, not references.
                if (_requestColor == value) return;
                _requestColor = value;
                OnPropertyChanged();
            }
        }

        public string SmallDate
        {
            get => _smallDate;
            set
            {
                if (string.Equals(_smallDate, value, StringComparison.Ordinal)) return;
                _smallDate = value;
                OnPropertyChanged();
            }
        }
    }
}
