/*
 * Helpers for formatting, comparing and classifying nullable DateTime values. The formatting
 * methods build on one another: the date-time strings join the culture's "d" and "t" patterns, and
 * the very short form joins the translated day and month names from the extension methods further
 * down. Comparisons work on calendar dates only, and they answer false, or 0 for DaysBetween, when
 * a required date is null. DateIsInRange relies on IsEmptyDate, so dates in the years that method
 * lists behave like missing values.
 */
using System;

namespace CyveTix.App.Helpers
{
    public static class DateHelper
    {
        /// <summary>
        /// Returns midnight of the Monday on or before dt, so weeks run Monday to Sunday.
        /// </summary>
        public static DateTime StartOfWeek(this DateTime dt)
        {
            // DayOfWeek counts Sunday as 0, so Monday gives 0 and Sunday gives -1; a Wednesday
            // gives 2 and moves back two days.
            int num = (int)(dt.DayOfWeek - 1);
            if (num < 0)
            {
                // Sunday wraps to 6 and moves back to the Monday six days earlier rather than
                // forward to the next day.
                num += 7;
            }

            // .Date drops the time, so a Wednesday at 15:30 becomes the Monday at 00:00.
            return dt.AddDays(-1 * num).Date;
        }

        public static string VeryShortDateFromDate(DateTime? input)
        {
            // Joins ShortDayName, the unpadded day number and ShortMonthName with spaces; with the
            // English fallback names this gives e.g. "Wed 5 Jun". input must have a value because
            // .Value is read directly.
            return string.Format("{0} {1} {2}", input.Value.ShortDayName(), input.Value.Day, input.Value.ShortMonthName());
        }

        public static string VeryShortDateTimeFromDate(DateTime? input)
        {
            // Adds the culture's short time after the very short date, e.g. "Wed 5 Jun 14:30"
            // under a 24-hour culture.
            return VeryShortDateFromDate(input) + " " + TimeOnlyFromDate(input);
        }

        public static string DateOnlyFromDate(DateTime? input)
        {
            if (!input.HasValue)
            {
                return null;
            }

            // "d" is the current culture's short date pattern, so the output depends on the
            // device's culture.
            return input.Value.ToString("d");
        }

        public static string DateTimeFromDate(DateTime? input)
        {
            return DateTimeFromDate(input, false);
        }

        public static string DateTimeFromDate(DateTime? input, bool includeTimezone)
        {
            if (!includeTimezone)
            {
                // A null input yields " - ", because both helpers return null and string
                // concatenation treats null as empty.
                return DateOnlyFromDate(input) + " - " + TimeOnlyFromDate(input);
            }

            // "zzz" appends the signed hour and minute offset, e.g. "(GMT +02:00)"; for a null
            // input the brackets stay empty as "(GMT )".
            return DateOnlyFromDate(input) + " - " + TimeOnlyFromDate(input) + " (GMT " +
                   (input.HasValue ? input.Value.ToString("zzz") : null) + ")";
        }

        public static string TimeOnlyFromDate(DateTime? input)
        {
            if (!input.HasValue)
            {
                return null;
            }

            return input.Value.ToString("t");
        }

        public static DateTime DateTimeFromTimeString(string time)
        {
            // Expects a 24-hour time with an unpadded hour and two-digit minutes, such as "9:05"
            // or "17:30". A null provider means the current culture, the result carries today's
            // date, and text in any other shape throws FormatException.
            return System.DateTime.ParseExact(time, "H:mm", null);
        }

        public static bool IsSameDay(DateTime? startDate, DateTime? endDate)
        {
            if (!startDate.HasValue || !endDate.HasValue)
            {
                return false;
            }

            // Only calendar dates are compared, so 08:00 and 23:59 on the same day count as the
            // same day.
            return startDate.Value.Date.Equals(endDate.Value.Date);
        }
        public static bool IsAllDay(DateTime? startDate, DateTime? endDate)
        {
            if (!startDate.HasValue || !endDate.HasValue)
            {
                return false;
            }

            // True for ranges such as 00:00 to 23:59 on one day, or 00:00 to 00:00 on the next
            // day, because IsEndOfDay also accepts midnight.
            return IsStartOfDay(startDate) && IsEndOfDay(endDate);
        }

        public static bool IsStartOfDay(DateTime? date)
        {
            if (!date.HasValue)
            {
                return false;
            }

            // Only hours and minutes are checked, so 00:00:45 still counts as the start of a day.
            if (date.Value.TimeOfDay.Hours == 0)
            {
                return date.Value.TimeOfDay.Minutes == 0;
            }
            else
            {
                return false;
            }
        }

        public static bool IsEndOfDay(DateTime? date)
        {
            if (!date.HasValue)
            {
                return false;
            }

            // Midnight counts as an end, so an end stored as the following day's 00:00 matches.
            // Otherwise only 23:59 matches, with any seconds.
            if (date.Value.TimeOfDay.Hours == 0 && date.Value.TimeOfDay.Minutes == 0)
            {
                return true;
            }
            if (date.Value.TimeOfDay.Hours == 23)
            {
                return date.Value.TimeOfDay.Minutes == 59;
            }
            else
            {
                return false;
            }
        }

        public static bool IsMultiDay(DateTime? startDate, DateTime? endDate)
        {
            if (!startDate.HasValue || !endDate.HasValue)
            {
                return false;
            }

            // When both dates are present, this is the negation of IsSameDay; if either is null,
            // both methods answer false.
            return !startDate.Value.Date.Equals(endDate.Value.Date);
        }

        public static int DaysBetween(DateTime? startDate, DateTime? endDate)
        {
            if (!startDate.HasValue || !endDate.HasValue)
            {
                return 0;
            }

            // Times are dropped before subtracting, so Monday 23:00 to Tuesday 01:00 gives 1, and
            // an end before the start gives a negative count.
            return (int)Math.Ceiling((endDate.Value.Date - startDate.Value.Date).TotalDays);
        }

        /// <summary>
        /// Inclusive date-only check of date against startDate through endDate.
        /// </summary>
        public static bool DateIsInRange(DateTime? date, DateTime? startDate, DateTime? endDate)
        {
            // A start that IsEmptyDate rejects means there is no range, so nothing matches.
            if (!date.HasValue || IsEmptyDate(startDate))
            {
                return false;
            }
            if (IsEmptyDate(endDate))
            {
                // A missing or empty end turns the range into the single start day, so only dates
                // on that day match.
                endDate = startDate;
            }

            return date.Value.Date >= startDate.Value.Date && date.Value.Date <= endDate.Value.Date;
        }

        public static string MonthName(this DateTime date)
        {
            string result;
            // Maps date.Month to a Translator key and passes the English name as the second
            // argument.
            switch (date.Month)
            {
                case 1:
                    result = Translator.Translate("5925", "January");
                    break;
                case 2:
                    result = Translator.Translate("5926", "February");
                    break;
                case 3:
                    result = Translator.Translate("5927", "March");
                    break;
                case 4:
                    result = Translator.Translate("10236", "April");
                    break;
                case 5:
                    result = Translator.Translate("5928", "May");
                    break;
                case 6:
                    result = Translator.Translate("5929", "June");
                    break;
                case 7:
                    result = Translator.Translate("5930", "July");
                    break;
                case 8:
                    result = Translator.Translate("10237", "August");
                    break;
                case 9:
                    result = Translator.Translate("10238", "September");
                    break;
                case 10:
                    result = Translator.Translate("5931", "October");
                    break;
                case 11:
                    result = Translator.Translate("16640", "November");
                    break;
                case 12:
                    result = Translator.Translate("5932", "December");
                    break;
                default:
                    result = "Not set";
                    break;
            }
            return result;
        }

        public static string ShortMonthName(this DateTime date)
        {
            string result;
            // Uses the same mapping as MonthName, but with three-letter names and a separate set
            // of keys; VeryShortDateFromDate uses it.
            switch (date.Month)
            {
                case 1:
                    result = Translator.Translate("16643", "Jan");
                    break;
                case 2:
                    result = Translator.Translate("16644", "Feb");
                    break;
                case 3:
                    result = Translator.Translate("16645", "Mar");
                    break;
                case 4:
                    result = Translator.Translate("16646", "Apr");
                    break;
                case 5:
                    result = Translator.Translate("16647", "May");
                    break;
                case 6:
                    result = Translator.Translate("16648", "Jun");
                    break;
                case 7:
                    result = Translator.Translate("16649", "Jul");
                    break;
                case 8:
                    result = Translator.Translate("16650", "Aug");
                    break;
                case 9:
                    result = Translator.Translate("16651", "Sep");
                    break;
                case 10:
                    result = Translator.Translate("16642", "Oct");
                    break;
                case 11:
                    result = Translator.Translate("16641", "Nov");
                    break;
                case 12:
                    result = Translator.Translate("16639", "Dec");
                    break;
                default:
                    result = "Not set";
                    break;
            }
            return result;
        }

        public static string ShortDayName(this DateTime date)
        {
            string result;
            // Three-letter day names keyed per DayOfWeek; VeryShortDateFromDate uses them.
            switch (date.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    result = Translator.Translate("23704", "Sun");
                    break;
                case DayOfWeek.Monday:
                    result = Translator.Translate("23705", "Mon");
                    break;
                case DayOfWeek.Tuesday:
                    result = Translator.Translate("23706", "Tue");
                    break;
                case DayOfWeek.Wednesday:
                    result = Translator.Translate("23707", "Wed");
                    break;
                case DayOfWeek.Thursday:
                    result = Translator.Translate("23708", "Thu");
                    break;
                case DayOfWeek.Friday:
                    result = Translator.Translate("23709", "Fri");
                    break;
                case DayOfWeek.Saturday:
                    result = Translator.Translate("23710", "Sat");
                    break;
                default:
                    result = "Not set";
                    break;
            }
            return result;
        }

        public static string FullDayName(this DateTime? date)
        {
            // Unlike ShortDayName, this extends DateTime? and returns an empty string for null.
            if (!date.HasValue)
            {
                return string.Empty;
            }
            switch (date.Value.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    return Translator.Translate("37616", "Monday");
                case DayOfWeek.Tuesday:
                    return Translator.Translate("37617", "Tuesday");
                case DayOfWeek.Wednesday:
                    return Translator.Translate("37618", "Wednesday");
                case DayOfWeek.Thursday:
                    return Translator.Translate("37619", "Thursday");
                case DayOfWeek.Friday:
                    return Translator.Translate("37620", "Friday");
                case DayOfWeek.Saturday:
                    return Translator.Translate("37621", "Saturday");
                case DayOfWeek.Sunday:
                    return Translator.Translate("37622", "Sunday");
                default:
                    return "Not set";
            }
        }

        public static bool IsEmptyDate(DateTime? date)
        {
            // A date counts as empty when it is null or its year is 0, 1899 or 1970, so
            // DateIsInRange treats any date in 1899 or 1970 as missing.
            return !date.HasValue || date.Value.Year == 0 || date.Value.Year == 1899 || date.Value.Year == 1970;
        }
    }
}
