/*
 * Builds one row of a sync selection list from a SyncItemType. The constructor picks a translated
 * name for each type, preticks the Hours and ProblemSolutions rows, and stores the description and
 * key. Tapping runs ContainerCommand, which toggles IsChecked. Every actual change raises a
 * property notification followed by ItemChecked, with the changed row as sender.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Calvetro.FieldService.Controls.Cells;
using Xamarin.Forms;

namespace Calvetro.FieldService.Controls.CellModels
{
    public class SyncDataCellModel : BaseCellModel<SyncDataCell>
    {
        private bool _isChecked;
        private SyncItemType _syncItemType;
        private string _name;
        private string _description;
        private string _key;
        private ImageSource _iconImage;

        [ExcludeFromCodeCoverage]
        public SyncDataCellModel(SyncItemType type, string description, string typeKey, string typeDescription)
        {
            ContainerCommand = new Command(HandleContainerCommand);

            // A type without a case here leaves Name null and IsChecked false.
            switch (type)
            {
                case SyncItemType.Work:
                    Name = Translator.Translate("38890", "Service activities");
                    break;
                case SyncItemType.Hours:
                    // This runs inside the constructor, so no ItemChecked handler exists yet to
                    // receive the change. The starting tick has to be read from IsChecked.
                    IsChecked = true;
                    Name = Translator.Translate("1723", "Hours");
                    break;
                case SyncItemType.Materials:
                    // With the translation "Warehouse" and typeDescription "Van 3", the name
                    // becomes "Warehouse : Van 3". typeDescription is used only here and is not
                    // stored.
                    Name = $"{Translator.Translate("1391", "Warehouse")} : {typeDescription}";
                    break;
                case SyncItemType.ProblemSolutions:
                    IsChecked = true;
                    Name = Translator.Translate("41992", "Problems and Solutions");
                    break;
            }

            // The switch reads the type parameter, so setting the property after the switch does
            // not change which name is chosen.
            SyncItemType = type;
            Description = description;
            // Key holds typeKey, while Description holds the separate description argument.
            Key = typeKey;
        }

        public event EventHandler ItemChecked;

        public ICommand ContainerCommand { get; }

        [ExcludeFromCodeCoverage]
        private void HandleContainerCommand()
        {
            // Routing the toggle through the property makes a tap raise the same notification and
            // ItemChecked as a direct assignment.
            IsChecked = !_isChecked;
        }

        public SyncItemType SyncItemType
        {
            get => _syncItemType;
            set
            {
                if (_syncItemType == value) return;
                _syncItemType = value;
                OnPropertyChanged();
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal)) return;
                _name = value;
                OnPropertyChanged();
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal)) return;
                _description = value;
                OnPropertyChanged();
            }
        }

        public string Key
        {
            get => _key;
            set
            {
                if (string.Equals(_key, value, StringComparison.Ordinal)) return;
                _key = value;
                OnPropertyChanged();
            }
        }

        public ImageSource IconImage
        {
            get => _iconImage;
            set
            {
                if (Equals(_iconImage, value)) return;
                _iconImage = value;
                OnPropertyChanged();
            }
        }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value) return;
                _isChecked = value;
                OnPropertyChanged();
                // Handlers get null event args and must use the sender to find which row changed
                // and read its IsChecked.
                ItemChecked?.Invoke(this, null);
            }
        }
    }
}
