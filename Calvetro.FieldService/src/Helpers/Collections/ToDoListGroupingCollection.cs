/*
 * A to-do list section built on GroupingCollection that adds header data and a refresh button. The
 * constructor hands the header to the base, copies it into BigHeader and wires RefreshCommand to
 * HandleAction. HandleAction raises RefreshTapped with the group itself, so one handler shared by
 * many groups can tell which group was tapped. Every property setter raises PropertyChanged only
 * when the value really changes.
 */
using CyveTix.App.Helpers;
using CyveTix.Helpers.Collections;
using Calvetro.FieldService.Constants;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using Xamarin.Forms;

namespace Calvetro.FieldService.Helpers.Collections
{
    public class ToDoListGroupingCollection<T> : GroupingCollection<T>
    {
        /// <summary>
        /// The group is passed as both sender and argument. With no subscriber, a tap does nothing.
        /// </summary>
        public event EventHandler<ToDoListGroupingCollection<T>> RefreshTapped;

        /// <summary>
        /// Both the base header and BigHeader start from groupHeader, but BigHeader can be changed
        /// on its own later.
        /// </summary>
        public ToDoListGroupingCollection(string groupHeader, string lastUpdatedText) : base(groupHeader)
        {
            LastUpdatedText = lastUpdatedText;
            BigHeader       = groupHeader;
            RefreshCommand  = new Command(HandleAction);
        }

        /// <summary>
        /// The command parameter is ignored, so the event carries only the group.
        /// </summary>
        private void HandleAction(object obj)
        {
            RefreshTapped?.Invoke(this, this);
        }

        /// <summary>
        /// Loaded through SvgIconLoader on every read, with nothing cached in this class.
        /// </summary>
        public Stream RefreshIcon => SvgIconLoader.GetStream(typeof(FieldServiceIcons), FieldServiceIcons.Sync);

        private GroupTypes _groupType;
        public  GroupTypes  GroupType
        {
            get => _groupType;
            set
            {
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


        private ICommand _refreshCommand;
        public  ICommand RefreshCommand
        {
            get => _refreshCommand;
            set
            {
                // The static Equals treats two nulls as equal and otherwise calls the first
                // object's Equals.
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
        /// Defaults to false, so the refresh button is hidden until a caller sets it.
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
        /// The lower-case name is what bindings must use as their path.
        /// </summary>
        public  DateTime date
        {
            get => _date;
            set
            {
                // DateTime.Equals compares ticks only, so the same ticks with a different Kind
                // count as equal and raise no event.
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
