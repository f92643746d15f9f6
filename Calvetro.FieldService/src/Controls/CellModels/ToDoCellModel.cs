using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Calvetro.FieldService.Constants;
using Calvetro.FieldService.Controls.Cells;
using Calvetro.FieldService.Models;
using System;
using System.IO;
using System.Windows.Input;
using Xamarin.Forms;
using Translator = CyveTix.App.Helpers.Translator;

namespace Calvetro.FieldService.Controls.CellModels
{
    /// <summary>
    /// Generic arguments name the small and the wide cell types that BaseCellModel pairs with this
    /// model.
    /// </summary>
    public class ToDoCellModel : BaseCellModel<ToDoSmallCell, ToDoWideCell>
    {
        #region Private Properties
        private string _onSignListLabel;
        #endregion
        #region Public Properties

        /// <summary>
        /// Stays null unless the constructor finds the item signed or waiting for realization.
        /// </summary>
        public string OnSignListLabel
        {
            get => _onSignListLabel;
            set
            {
                // Ordinal comparison treats two nulls as equal, so assigning null over null raises
                // no notification.
                if (string.Equals(_onSignListLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _onSignListLabel = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Private Properties

        private string _localChangesLabel;
        #endregion
        #region Public Properties

        /// <summary>
        /// Set only when the item lacks main-card data or has local changes; otherwise it remains
        /// null.
        /// </summary>
        public string LocalChangesLabel
        {
            get => _localChangesLabel;
            set
            {
                if (string.Equals(_localChangesLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _localChangesLabel = value;
                OnPropertyChanged();
            }
        }
        #endregion

        /// <summary>
        /// Expression-bodied, so every read calls the loader again and no change notification is
        /// ever raised. The core icon uses the overload without a type, while the field-service
        /// icons below pass GetType(), the runtime type of this model.
        /// </summary>
        public Stream MoreIcon => SvgIconLoader.GetStream(CoreIcons.CircleInfo);

        public Stream ConfigIcon => SvgIconLoader.GetStream(GetType(), FieldServiceIcons.Config);

        public Stream ProblemIcon => SvgIconLoader.GetStream(GetType(), FieldServiceIcons.Torchlight);

        public Stream SignIcon => SvgIconLoader.GetStream(GetType(), FieldServiceIcons.SignNow);

        public Stream SerialIcon => SvgIconLoader.GetStream(GetType(), FieldServiceIcons.Barcode);

        #region Private Properties

        private Stream _localChangesIcon;
        #endregion
        #region Public Properties

        /// <summary>
        /// Stays null when the constructor finds neither missing main-card data nor local changes.
        /// </summary>
        public Stream LocalChangesIcon
        {
            get => _localChangesIcon;
            set
            {
                // Stream does not override Equals, so this compares references: a different stream
                // for the same icon still counts as a change.
                if (Equals(_localChangesIcon, value))
                {
                    return;
                }
                _localChangesIcon = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Private Properties

        private bool _isMoreVisible;
        #endregion
        #region Public Properties

        /// <summary>
        /// False for History and Related items, true for all other item types.
        /// </summary>
        public bool IsMoreVisible
        {
            get => _isMoreVisible;
            set
            {
                if (_isMoreVisible == value)
                {
                    return;
                }

                _isMoreVisible = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region Private Properties

        private bool _isExpanded;
        #endregion
        #region Public Properties

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value)
                {
                    return;
                }

                _isExpanded = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region Private Properties

        private string _accountName;
        #endregion
        #region Public Properties

        /// <summary>
        /// Holds the engineer's name for History and Related items, and the account name otherwise.
        /// </summary>
        public string AccountName
        {
            get => _accountName;
            set
            {
                if (string.Equals(_accountName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _accountName = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Private Properties

        private ToDoItem _item;
        #endregion
        #region Public Properties

        public ToDoItem Item
        {
            get => _item;
            set
            {
                if (Equals(_item, value))
                {
                    return;
                }

                _item = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Private Properties

        private bool _hasLocalChanges;
        #endregion
        #region Public Properties

        /// <summary>
        /// Reset to false in the constructor and raised there by either of the two local-change
        /// cases.
        /// </summary>
        public bool HasLocalChanges
        {
            get => _hasLocalChanges;
            set
            {
                if (_hasLocalChanges == value)
                {
                    return;
                }

                _hasLocalChanges = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Private Properties

        private bool _isOnSignList;
        #endregion
        #region Public Properties

        public bool IsOnSignList
        {
            get => _isOnSignList;
            set
            {
                if (_isOnSignList == value)
                {
                    return;
                }

                _isOnSignList = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Private Properties

        private string _startTime;
        #endregion
        #region Public Properties

        /// <summary>
        /// Text produced by DateHelper.TimeOnlyFromDate from the item's start date, not a DateTime.
        /// </summary>
        public string StartTime
        {
            get => _startTime;
            set
            {
                if (string.Equals(_startTime, value, StringComparison.Ordinal))
                {
                    return;
                }

                _startTime = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Private Properties

        private string _endTime;
        #endregion
        #region Public Properties

        public string EndTime
        {
            get => _endTime;
            set
            {
                if (string.Equals(_endTime, value, StringComparison.Ordinal))
                {
                    return;
                }

                _endTime = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Private Properties

        private string _address1;
        #endregion
        #region Public Properties

        /// <summary>
        /// Holds the service address when the item has one that is not blank, and the item's main
        /// address otherwise.
        /// </summary>
        public string Address1
        {
            get => _address1;
            set
            {
                if (string.Equals(_address1, value, StringComparison.Ordinal))
                {
                    return;
                }

                _address1 = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region Private Properties

        private string _address2;
        #endregion
        #region Public Properties

        public string Address2
        {
            get => _address2;
            set
            {
                if (string.Equals(_address2, value, StringComparison.Ordinal))
                {
                    return;
                }

                _address2 = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Private Properties

        private Color _requestColor;
        #endregion
        #region Public Properties

        /// <summary>
        /// Xamarin.Forms Color is a struct, so == compares its components and an equal color raises
        /// nothing.
        /// </summary>
        public Color RequestColor
        {
            get => _requestColor;
            set
            {
                if (_requestColor == value)
                {
                    return;
                }

                _requestColor = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Private Properties

        private bool _showProblem;
        #endregion
        #region Public Properties

        /// <summary>
        /// True when the problem description has any non-whitespace text, which lets the torchlight
        /// icon be shown.
        /// </summary>
        public bool ShowProblem
        {
            get => _showProblem;
            set
            {
                if (_showProblem == value)
                {
                    return;
                }

                _showProblem = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region Private Properties

        private Color _signColor;
        #endregion

        #region Public Properties

        /// <summary>
        /// Green for signed or to-be-signed items and the secondary accent for items on the sign
        /// list; otherwise it keeps the struct's default value.
        /// </summary>
        public Color SignColor
        {
            get => _signColor;
            set
            {
                if (_signColor == value)
                {
                    return;
                }

                _signColor = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Private Properties

        private Color _localChangesColor;

        #endregion
        #region Public Properties

        public Color LocalChangesColor
        {
            get => _localChangesColor;
            set
            {
                if (_localChangesColor == value)
                {
                    return;
                }

                _localChangesColor = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Private Properties

        private string _smallDate;
        #endregion
        #region Public Properties

        /// <summary>
        /// Empty when the caller asks not to show the date in the cell.
        /// </summary>
        public string SmallDate
        {
            get => _smallDate;
            set
            {
                if (string.Equals(_smallDate, value, StringComparison.Ordinal))
                {
                    return;
                }

                _smallDate = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Public Events

        /// <summary>
        /// Raised with the value of GetViewCell() as the sender, not this model, so handlers can
        /// reach the cell.
        /// </summary>
        public event EventHandler<ToDoItem> MoreTapped;

        /// <summary>
        /// Raised with this model as the sender.
        /// </summary>
        public event EventHandler<ToDoItem> Tapped;
        #endregion

        #region Constructors

        /// <summary>
        /// hasMaincardData false marks the entry "Not updated" whatever hasChanges says. itemType
        /// selects whose name is shown: the engineer's for History and Related, the account's
        /// otherwise.
        /// </summary>
        public ToDoCellModel(ToDoItem item, bool hasChanges, bool hasMaincardData, bool showDateInCell, ItemType itemType)
        {
            // Assigned first because later lines read Item.AccountName and the configuration
            // fields through the property.
            Item = item;
            MoreTappedCommand = new Command(HandleMoreTapped);
            TappedCommand = new Command(HandleTappedCommand);

            // Set explicitly so the notifications for these defaults fire before the conditional
            // assignments below.
            IsExpanded = false;
            SerialNumberVisible = false;

            // History and related entries show who did the work and hide the "more" action.
            if (itemType == ItemType.History || itemType == ItemType.Related)
            {
                SubText = item.Engineer;
                AccountName = item.Engineer;
                IsMoreVisible = false;
            }
            else
            {
                SubText = item.AccountName;

                // When AccountName is null the property is left at its null default.
                if (item.AccountName != null)
                {
                    AccountName = Item.AccountName;
                }

                IsMoreVisible = true;
            }

            // The serial row appears only for a non-empty description; otherwise it stays hidden
            // and its text stays null.
            if (!string.IsNullOrEmpty(item.SerialNumberDescription))
            {
                SerialNumberVisible = true;
                SerialNumberText = item.SerialNumberDescription;
            }

            // C# concatenation turns null into empty text, so a header "A" with no description
            // gives "A - ", and both missing gives " - ".
            ConfigurationText = Item.ConfigurationHeader + " - " + Item.ConfigurationDescription;

            SmallDate = showDateInCell ? DateHelper.VeryShortDateFromDate(item.StartDate) : string.Empty;
            StartTime = DateHelper.TimeOnlyFromDate(item.StartDate);
            EndTime = DateHelper.TimeOnlyFromDate(item.EndDate);

            // Whitespace-only text counts as missing, so a service address of "  " falls back to
            // the main address. With that fallback, ZipCode "1234" and City null give "1234 ".
            if (item.ServiceAddress != null && !string.IsNullOrWhiteSpace(item.ServiceAddress))
            {
                Address1 = item.ServiceAddress;
                Address2 = item.ServiceZipCode + " " + item.ServiceCity;
            }
            else
            {
                Address1 = item.Address;
                Address2 = item.ZipCode + " " + item.City;
            }

            RequestColor = Utilities.GetHexColor(item.RequestColor);
            ShowProblem = !string.IsNullOrWhiteSpace(item.ProblemDescription);
            // Both flags start false; the branches below may set them to true.
            HasLocalChanges = false;
            IsOnSignList = false;

            // Missing main-card data is checked before local changes and wins over them. For
            // example, hasMaincardData false with hasChanges true shows "Not updated" in RedMedium
            // with the warning icon. Each resource key must exist and hold a Color, or the lookup
            // and cast fail.
            if (!hasMaincardData)
            {
                HasLocalChanges = true;
                LocalChangesLabel = Translator.Translate("26606", "Not updated");
                LocalChangesColor = (Color)Application.Current.Resources["RedMedium"];
                LocalChangesIcon = SvgIconLoader.GetStream(CoreIcons.Warning);
            }
            else if (hasChanges)
            {
                HasLocalChanges = true;
                LocalChangesLabel = Translator.Translate("43919", "Local Changes");
                LocalChangesColor = (Color)Application.Current.Resources["LocalChangesContrast"];
                LocalChangesIcon = SvgIconLoader.GetStream(CoreIcons.Refresh);
            }

            // Signing is checked before realization. An item whose Status carries both the
            // ToBeSigned and ToBeRealized flags is shown as "Signed" in green. HasFlag tests a
            // single bit, so other flags set alongside it do not matter.
            if (item.Signed || item.Status.HasFlag(Status.ToBeSigned))
            {
                IsOnSignList = true;
                OnSignListLabel = Translator.Translate("40924", "Signed");
                SignColor = (Color)Application.Current.Resources["GreenMedium"];
            }
            else if (item.ActualRealization || item.Status.HasFlag(Status.ToBeRealized))
            {
                IsOnSignList = true;
                OnSignListLabel = Translator.Translate("40938", "On sign list");
                SignColor = (Color)Application.Current.Resources["SecundaryAccentColor"];
            }

        }

        /// <summary>
        /// The command parameter is ignored; the event always carries the item stored in Item.
        /// </summary>
        private void HandleTappedCommand(object obj)
        {
            Tapped?.Invoke(this, Item);
        }

        /// <summary>
        /// The sender comes from GetViewCell() at the moment of the tap, not from the time the
        /// model was built.
        /// </summary>
        private void HandleMoreTapped(object obj)
        {
            MoreTapped?.Invoke(GetViewCell(), Item);
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Starts at 100 and is never changed by this class; assigning 100 again raises nothing.
        /// </summary>
        private double _cellHeight = 100;
        #endregion
        #region Public Properties

        public double CellHeight
        {
            get => _cellHeight;
            set
            {
                if (_cellHeight == value)
                {
                    return;
                }

                _cellHeight = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Private Properties

        private ICommand _moreTappedCommand;
        #endregion
        #region Public Properties

        /// <summary>
        /// The public setter lets callers swap the command; the constructor installs one bound to
        /// HandleMoreTapped.
        /// </summary>
        public ICommand MoreTappedCommand
        {
            get => _moreTappedCommand;
            set
            {
                if (Equals(_moreTappedCommand, value))
                {
                    return;
                }

                _moreTappedCommand = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region Private Properties

        private ICommand _tappedCommand;
        #endregion
        #region Public Properties

        public ICommand TappedCommand
        {
            get => _tappedCommand;
            set
            {
                if (Equals(_tappedCommand, value))
                {
                    return;
                }

                _tappedCommand = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Private Properties

        private string _configurationText;
        #endregion
        #region Public Properties

        public string ConfigurationText
        {
            get => _configurationText;
            set
            {
                if (string.Equals(_configurationText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _configurationText = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Private Properties

        private bool _serialNumberVisible;

        #endregion
        #region Public Properties

        /// <summary>
        /// Private setter: only this class decides visibility, and it does so only from the item's
        /// serial number description.
        /// </summary>
        public bool SerialNumberVisible
        {
            get => _serialNumberVisible;
            private set
            {
                if (_serialNumberVisible == value)
                {
                    return;
                }

                _serialNumberVisible = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Private Properties

        private string _serialNumberText;
        #endregion
        #region Public Properties

        /// <summary>
        /// Filled only when SerialNumberDescription is not empty.
        /// </summary>
        public string SerialNumberText
        {
            get => _serialNumberText;
            set
            {
                if (string.Equals(_serialNumberText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _serialNumberText = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Private Properties

        private string _subText;
        #endregion
        #region Public Properties

        /// <summary>
        /// Same source as AccountName, except that AccountName is skipped when the account name is
        /// null while SubText is assigned regardless.
        /// </summary>
        public string SubText
        {
            get => _subText;
            set
            {
                if (string.Equals(_subText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _subText = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region Private Properties

        private ToDoSmallCell _cell;
        #endregion
        #region Public Properties

        /// <summary>
        /// The internal setter allows assignment only from inside this assembly; this class never
        /// assigns it.
        /// </summary>
        public ToDoSmallCell Cell
        {
            get => _cell;
            internal set
            {
                if (Equals(_cell, value))
                {
                    return;
                }

                _cell = value;
                OnPropertyChanged();
            }
        }
        #endregion
    }
}
