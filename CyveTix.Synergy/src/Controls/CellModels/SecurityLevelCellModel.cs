/*
 * Edits an integer security level through two linked controls: a picker over the levels 0–4 and
 * 10–101, and a list of named values parsed from the property's options. Choosing a level writes
 * it to the property and selects the matching named value; every level from 11 to 99 maps to the
 * entry for 10. Choosing a named value sets the level in turn. The initialized flag keeps the link
 * from named value to level off during construction, so Refresh can set both without feeding back.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyveTix.Synergy.Controls.Controls.CellModels;
using CyveTix.Synergy.DataModels;
using CyveTix.Synergy.Models;

namespace CyveTix.Synergy.Controls.CellModels
{
    public class SecurityLevelCellModel : BaseEntityCellModel<Controls.CellViews.SecurityLevelCell>
    {
        private readonly EntityProperty<int?> _property;

        private int _value;

        /// <summary>
        /// Stays false until the constructor's Refresh has finished.
        /// </summary>
        private bool _initialized;

        private List<SecurityLevelSelectionValue> _values;
        private SecurityLevelSelectionValue _selectedValue;
        private ObservableCollection<int> _securityLevels;
        private int _selectedSecurityLevel;

        public SecurityLevelCellModel(EntityProperty<int?> requestProperty)
            : base(requestProperty, null)
        {
            _property = requestProperty;
            IsEnabled = !requestProperty.HasNoRights && !requestProperty.IsReadOnly;
            SecurityLevels = new ObservableCollection<int>();
            // Adds 0 to 4 and 10 to 101, 97 levels in all, so 5 to 9 are not offered.
            for (var x = 0; x <= 101; x++)
            {
                if (x <= 4  || x >= 10)
                    SecurityLevels.Add(x);
            }
            
            
            Values = new List<SecurityLevelSelectionValue>();
            foreach (var value in requestProperty.SelectionValues)
            {
                // An option whose value is not an integer gets 0.
                int.TryParse(value.Value, out var intValue);
                Values.Add(new SecurityLevelSelectionValue
                {
                    Value = intValue,
                    Description = value.Description
                });
            }

            Refresh();
            _initialized = true;
        }

        public int Value
        {
            get => _value;
            set
            {
                if (_value == value)
                    return;
                _value = value;
                OnPropertyChanged();
            }
        }

        public List<SecurityLevelSelectionValue> Values
        {
            get => _values;
            set
            {
                if (Equals(Values, value))
                    return;
                _values = value;
                OnPropertyChanged();
            }
        }

        public SecurityLevelSelectionValue SelectedValue
        {
            get => _selectedValue;
            set
            {
                if (Equals(_selectedValue, value))
                    return;
                // Null is ignored, so the view cannot clear the selection.
                if (value != null)
                {
                    _selectedValue = value;
                    OnPropertyChanged();
                    // Setting the level selects the matching entry again, and because that entry
                    // is already selected the equality check stops the cycle.
                    if (_initialized)
                        SelectedSecurityLevel = value.Value;
                }
            }
        }

        public ObservableCollection<int> SecurityLevels
        {
            get => _securityLevels;
            set
            {
                if (Equals(SecurityLevels, value))
                    return;
                _securityLevels = value;
                OnPropertyChanged();
            }
        }

        public int SelectedSecurityLevel
        {
            get => _selectedSecurityLevel;
            set
            {
                if (_selectedSecurityLevel == value)
                    return;
                if (_selectedSecurityLevel != value)
                {
                    _selectedSecurityLevel = value;
                    OnPropertyChanged();
                    _property.Value = value;

                    // Requires Values to hold an entry with value 10. Level 10 itself, levels 0 to
                    // 4 and levels of 100 or more look up their own exact entry.
                    if (value > 10 && value < 100)
                        SelectedValue = Values.First(x => x.Value == 10);
                    else
                    {
                        var val = Values.FirstOrDefault(x => x.Value == value);
                        // A level with no named entry leaves the previous selection in place.
                        if (val != null)
                        {
                            SelectedValue = val;
                        }

                    }
                    
                }
            }
        }

        public override void Refresh()
        {
            Caption = _property.Caption;
            if (_property.Value != null)
            {
                Value = _property.Value ?? 10;
                // Setting the level also writes it back to the property, so only the named
                // selection really changes here.
                SelectedSecurityLevel = (int)_property.Value;
                if (SelectedValue == null)
                    SelectedValue = Values.FirstOrDefault(x => x.Value == _property.Value);
            }
            else
            {
                // On the first refresh the level moves from 0 to 10, and the write-through in the
                // setter sets the empty property to 10 as well.
                Value = 10;
                SelectedSecurityLevel = 10;
            }
        }
    }
}
