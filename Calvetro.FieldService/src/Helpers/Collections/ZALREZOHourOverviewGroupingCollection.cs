/*
 * A section for an hour overview list built on GroupingCollection. It has the same header, refresh
 * and date members as the to-do list group, with three differences: it is keyed by
 * ZALREZOGroupTypes, it uses the core Refresh icon, and it adds a separate HoursHeader. Tapping
 * refresh runs HandleAction, which raises RefreshTapped with this group as both sender and
 * argument so a shared handler knows which section to reload. Setters notify only on real changes,
 * comparing strings ordinally, so bound headers redraw only when their text differs.
 */
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.Helpers.Collections;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using Xamarin.Forms;

namespace Calvetro.FieldService.Helpers.Collections
{
    public class ZALREZOHourOverviewGroupingCollection<T> : GroupingCollection<T>
    {
        public event EventHandler<ZALREZOHourOverviewGroupingCollection<T>> RefreshTapped;

        /// <summary>
        /// groupHeader seeds both the base header and BigHeader. HoursHeader and LastUpdatedText
        /// are independent of it, and HoursHeader is not set here.
        /// </summary>
        public ZALREZOHourOverviewGroupingCollection(string groupHeader, string lastUpdatedText) : base(groupHeader)
        {
            LastUpdatedText = lastUpdatedText;
            BigHeader       = groupHeader;
            RefreshCommand  = new Command(HandleAction);
        }

        /// <summary>
        /// The command parameter is ignored. Without a subscriber, the tap has no effect.
        /// </summary>
        private void HandleAction(object obj)
        {
            RefreshTapped?.Invoke(this, this);
        }

        /// <summary>
        /// Comes from the shared core icon set rather than an app-specific one, and is loaded again
        /// on every read.
        /// </summary>
        public Stream RefreshIcon => SvgIconLoader.GetStream(CoreIcons.Refresh);

        private ZALREZOGroupTypes _groupType;
        public  ZALREZOGroupTypes  GroupType
        {
            get => _groupType;
            set
            {
                // Enum values are compared directly, so assigning the current value raises no
                // event.
                if (_groupType == value)
                {
                    return;
                }

                _groupType = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GroupType)));
            }
        }

        private bool _showDateInCells;
        public  bool ShowDateInCells
        {
            get => _showDateInCells;
            set
            {
                if (_showDateInCells == value)
                {
                    return;
                }

                _showDateInCells = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowDateInCells)));
            }
        }

        private string _lastUpdatedText;
        public  string LastUpdatedText
        {
            get => _lastUpdatedText;
            set
            {
                if (string.Equals(_lastUpdatedText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _lastUpdatedText = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LastUpdatedText)));
            }
        }

        private string _bigHeader;
        public  string BigHeader
        {
            get => _bigHeader;
            set
            {
                if (string.Equals(_bigHeader, value, StringComparison.Ordinal))
                {
                    return;
                }

                _bigHeader = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(BigHeader)));
            }
        }

        /// <summary>
        /// Starts as null and stays null until a caller assigns header text for the hours column.
        /// </summary>
        private string _hoursHeader;
        public  string HoursHeader
        {
            get => _hoursHeader;
            set
            {
                if (string.Equals(_hoursHeader, value, StringComparison.Ordinal))
                {
                    return;
                }

                _hoursHeader = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(HoursHeader)));
            }
        }


        private ICommand _refreshCommand;
        public  ICommand RefreshCommand
        {
            get => _refreshCommand;
            set
            {
                // Equals(object, object) treats two nulls as equal. Assigning a different command
                // instance raises the event so bindings pick it up.
                if (Equals(_refreshCommand, value))
                {
                    return;
                }

                _refreshCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RefreshCommand)));
            }
        }

        private bool _refreshVisible;
        /// <summary>
        /// Defaults to false, so the refresh control stays hidden until it is enabled.
        /// </summary>
        public  bool RefreshVisible
        {
            get => _refreshVisible;
            set
            {
                if (_refreshVisible == value)
                {
                    return;
                }

                _refreshVisible = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RefreshVisible)));
            }
        }


        private DateTime _date;
        /// <summary>
        /// Bindings must use the lower-case path "date".
        /// </summary>
        public  DateTime date
        {
            get => _date;
            set
            {
                // Two values with equal ticks but a different Kind count as equal, so no change
                // event is raised.
                if (DateTime.Equals(_date, value))
                {
                    return;
                }

                _date = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(date)));
            }
        }
    }
}
