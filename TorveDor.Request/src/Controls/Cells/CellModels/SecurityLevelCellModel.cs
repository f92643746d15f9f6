/*
 * Presents an int? request property as two linked selectors: a list of numeric levels and a list
 * of described values taken from the property's selection values. Setting SelectedSecurityLevel
 * writes the level into the property and then picks the matching described value. Setting
 * SelectedValue after construction moves the level to that value. Refresh loads the property's
 * current value into both selectors and falls back to 10 when it is null. The constructor fills
 * Values before calling Refresh, and it sets _initialized only after Refresh has run.
 */
using TorveDor.Request.Controls.Cells.CellViews;
using TorveDor.Request.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TorveDor.Request.Controls.Cells.CellModels
{
    public class SecurityLevelCellModel : BaseRequestCellModel<SecurityLevelCell>
    {
        private readonly RequestProperty<int?> _property;
        public SecurityLevelCellModel(RequestProperty<int?> requestProperty)
            : base(requestProperty)
        {
            _property = requestProperty;
            // Editing is allowed only when the user has rights and the property is not read-only.
            IsEnabled = !requestProperty.HasNoRights && !requestProperty.IsReadOnly;
            // Initialize the security levels
            SecurityLevels = new ObservableCollection<int>();
            // Builds the levels 0–4 and 10–101, skipping 5–9, which gives 5 + 92 = 97 entries.
            for (var i = 0; i <= 101; i++)
            {
                if (i > 4 && i < 10)
                {
                    continue;
                }
                SecurityLevels.Add(i);
            }
            // Init selection values
            Values = new List<SecurityLevelSelectionValue>();
            foreach (var selection in requestProperty.SelectionValues)
            {
                // A selection value that does not parse as an int becomes 0, so several entries
                // can share 0, and FirstOrDefault then returns the first of them.
                var value = int.TryParse(selection.Value, out var securityLevel) ? securityLevel : 0;
                Values.Add(new SecurityLevelSelectionValue
                {
                    Value = value,
                    Description = selection.Description
                });
            }
            Refresh(); // Now refresh
            // Set after Refresh so that selections made while constructing do not feed back into
            // SelectedSecurityLevel.
            _initialized = true;
        }

        private int _value;
        public int Value
        {
            get => _value;
            set
            {
                if (_value == value)
                {
                    return;
                }
                _value = value;
                OnPropertyChanged();
            }
        }

        private List<SecurityLevelSelectionValue> _values;
        public List<SecurityLevelSelectionValue> Values
        {
            get => _values;
            set
            {
                if (Equals(Values, value))
                {
                    return;
                }
                _values = value;
                OnPropertyChanged();
            }
        }

        private bool _initialized;
        private SecurityLevelSelectionValue _selectedValue;
        public SecurityLevelSelectionValue SelectedValue
        {
            get => _selectedValue;
            set
            {
                if (Equals(_selectedValue, value))
                {
                    return;
                }
                // Null is ignored, so once a value is selected it cannot be cleared.
                if (value != null)
                {
                    _selectedValue = value;
                    OnPropertyChanged();
                    // The equality checks at the top of both setters stop this call from bouncing
                    // between the two setters without end.
                    if (_initialized)
                    {
                        SelectedSecurityLevel = value.Value; // Make sure the slider changed as well
                    }
                }
            }
        }

        private ObservableCollection<int> _securityLevels;
        public ObservableCollection<int> SecurityLevels
        {
            get => _securityLevels;
            set
            {
                if (Equals(SecurityLevels, value))
                {
                    return;
                }
                _securityLevels = value;
                OnPropertyChanged();
            }
        }

        private int _selectedSecurityLevel;
        public int SelectedSecurityLevel
        {
            get => _selectedSecurityLevel;
            set
            {
                if (_selectedSecurityLevel == value)
                {
                    return;
                }
                if (_selectedSecurityLevel != value)
                {
                    _selectedSecurityLevel = value;
                    OnPropertyChanged();
                    _property.Value = value; // Set the current value on the property
                    // When between 10 and 100 we need to set guard to not accessible
                    if (value > 10 && value < 100) 
                    {
                        // First throws InvalidOperationException when no described value equals
                        // 10.
                        SelectedValue = Values.First(x => x.Value == 10); // Default for not accessible
                        return; // Prevents the first level from getting selected next
                    }
                    // Get the first value that matches the selected level
                    var selected = Values.FirstOrDefault(x => x.Value == value);
                    if (selected != null)
                    {
                        SelectedValue = selected;
                    }
                }
            }
        }

        public override void Refresh()
        {
            Caption = _property.Caption;
            if (_property.Value != null)
            {
                Value = _property.Value.Value;
                SelectedSecurityLevel = _property.Value.Value;
                // Needed when the setter returned early because the level was unchanged. For
                // example, a property value of 0 matches the initial level of 0, so no selection
                // would be made.
                if (SelectedValue == null)
                {
                    SelectedValue = Values.FirstOrDefault(x => x.Value == _property.Value.Value);
                }
            }
            else
            {
                // The setter below also writes 10 back into the property, so a null value becomes
                // 10.
                Value = 10;
                SelectedSecurityLevel = 10;
            }
        }
    }
}
