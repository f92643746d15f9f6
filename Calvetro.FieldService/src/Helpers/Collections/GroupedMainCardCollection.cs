/*
 * A grouped-list section whose items sit in the base ObservableCollection and whose header is
 * built from one MainCard. The constructor copies the header text from the card once: the main
 * hour line's date and time range, and the configuration description, address, location and
 * city/zip. Each header setter compares the new value ordinally and raises PropertyChanged only
 * when it differs, so bound header views refresh only on real changes.
 */
using CyveTix.App.Helpers;
using Calvetro.FieldService.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Calvetro.FieldService.Helpers.Collections
{
    public class GroupedMainCardCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// The strings below are snapshots taken at construction. Later edits to this card appear
        /// only if the matching setters are called.
        /// </summary>
        public MainCard MainCard { get; }

        public GroupedMainCardCollection(MainCard mainCard)
        {
            MainCard = mainCard;

            // Picks the first line flagged as main. If there is none, or it is not an HourLine,
            // the pattern fails and date and time stay null.
            if (mainCard.Lines.FirstOrDefault(l => l.IsMainLine) is HourLine mainLine)
            {
                MainHourLineDate = DateHelper.DateOnlyFromDate(mainLine.StartDate);
                // Uses a 24-hour clock, so a start of 08:00 and an end of 16:30 give "08:00 -
                // 16:30".
                MainHourLineTime = mainLine.StartTime.ToString("HH:mm") + " - " + mainLine.EndTime.ToString("HH:mm");
            }

            Configuration         = mainCard.ConfigurationDescription;
            ConfigurationAddress  = mainCard.ConfigurationAddress;
            ConfigurationLocation = mainCard.ConfigurationLocation;
            // Joins the two with one space. A null part concatenates as empty, so a null city and
            // zip "1000" give " 1000".
            ConfigurationCityZip  = mainCard.ConfigurationCity + " " + mainCard.ConfigurationZip;
        }

        private string _mainHourLineDate;
        public  string MainHourLineDate
        {
            get => _mainHourLineDate;
            set
            {
                // Ordinal comparison, so a change in case alone counts as a change, and null
                // equals null, so clearing an already-null value raises nothing.
                if (string.Equals(_mainHourLineDate, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _mainHourLineDate = value;
                // Raised through the base collection's PropertyChanged, the same event it uses for
                // Count and indexer changes.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MainHourLineDate)));
            }
        }

        private string _mainHourLineTime;
        public  string MainHourLineTime
        {
            get => _mainHourLineTime;
            set
            {
                if (string.Equals(_mainHourLineTime, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _mainHourLineTime = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MainHourLineTime)));
            }
        }

        private string _configuration;
        public  string Configuration
        {
            get => _configuration;
            set
            {
                if (string.Equals(_configuration, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _configuration = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Configuration)));
            }
        }

        private string _configurationAddress;
        public  string ConfigurationAddress
        {
            get => _configurationAddress;
            set
            {
                if (string.Equals(_configurationAddress, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _configurationAddress = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ConfigurationAddress)));
            }
        }

        private string _configurationLocation;
        public  string ConfigurationLocation
        {
            get => _configurationLocation;
            set
            {
                if (string.Equals(_configurationLocation, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _configurationLocation = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ConfigurationLocation)));
            }
        }


        private string _configurationCityZip;
        public  string ConfigurationCityZip
        {
            get => _configurationCityZip;
            set
            {
                if (string.Equals(_configurationCityZip, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _configurationCityZip = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ConfigurationCityZip)));
            }
        }


        /// <summary>
        /// Translated again on every read, with no backing field and no change notification, so
        /// bindings show a new language only when they read it again.
        /// </summary>
        public string HoursMaterialsLabel => Translator.Translate("40851", "Hours & Materials");
    }
}
