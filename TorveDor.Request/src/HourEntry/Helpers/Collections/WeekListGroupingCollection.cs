/*
 * A group of week list items whose title is a short date plus the year, extended with a day label,
 * a duration header, a start date, a capacity flag and a schedule row. Every property setter
 * compares the new value with the stored one and returns early, so change notifications through
 * the base collection's OnPropertyChanged fire only on a real change. The constructor fills three
 * of these properties; IsCapacityGroup stays false and ScheduleItem stays null until set, and
 * ScheduleItem can be set only from inside this assembly.
 */
using CyveTix.Helpers.Collections;
using TorveDor.Request.HourEntry.Models;
using System;
using CyveTix.App.Helpers;

namespace TorveDor.Request.HourEntry.Helpers.Collections
{
    public class WeekListGroupingCollection<T> : GroupingCollection<T>
    {
        private string durationHeader;

        public string DurationHeader
        {
            get
            {
                return this.durationHeader;
            }

            set
            {
                // Ordinal comparison is case-sensitive, so a header that differs only in letter
                // case still raises a change.
                if (string.Equals(this.durationHeader, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.durationHeader = value;
                this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(DurationHeader)));
            }
        }

        private string groupDay;
        public string GroupDay
        {
            get
            {
                return this.groupDay;
            }

            set
            {
                if (string.Equals(this.groupDay, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.groupDay = value;
                this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(GroupDay)));
            }
        }

        private DateTime startDate;
        public DateTime StartDate
        {
            get
            {
                return this.startDate;
            }
            set
            {
                // DateTime.Equals compares ticks only, so a value differing only in Kind counts as
                // unchanged and raises no event.
                if (DateTime.Equals(this.startDate, value))
                {
                    return;
                }
                this.startDate = value;
                this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(StartDate)));
            }
        }

        private Boolean isCapacityGroup;
        public Boolean IsCapacityGroup
        {
            get
            {
                return this.isCapacityGroup;
            }
            set
            {
                if (this.isCapacityGroup == value)
                {
                    return;
                }
                this.isCapacityGroup = value;
                this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(IsCapacityGroup)));
            }
        }

        private ScheduleHoursListItem scheduleItem;
        public ScheduleHoursListItem ScheduleItem
        {
            get
            {
                return this.scheduleItem;
            }
            internal set
            {
                if (object.Equals(this.scheduleItem, value))
                {
                    return;
                }

                this.scheduleItem = value;
                this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(ScheduleItem)));
            }
        }

        /// <summary>
        /// The base title is DateHelper.VeryShortDateFromDate upper-cased with invariant culture, a
        /// space and the four-digit year; the constructor then sets StartDate, DurationHeader and
        /// GroupDay, each raising a change unless the value equals the field's default
        /// (DateTime.MinValue or null).
        /// </summary>
        public WeekListGroupingCollection(string groupDay,DateTime date, string durationHeader) : base(DateHelper.VeryShortDateFromDate(date).ToUpperInvariant() + " " + date.ToString("yyyy"))
        {
            this.StartDate = date;
            this.DurationHeader = durationHeader;
            this.GroupDay = groupDay;
        }
    }
}
