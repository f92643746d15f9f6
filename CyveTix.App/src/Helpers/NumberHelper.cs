/*
 * Converts decimal hours to TimeSpans and "H:MM" strings, and converts ints to and from the dotted
 * eight-digit entity number format.
 */
using System;

namespace CyveTix.App.Helpers
{
    public static class NumberHelper
    {
        public static TimeSpan TimespanFromDouble(double value)
        {
            // The sign is dropped, so -1.5 and 1.5 both give 1:30.
            double positiveValue = Math.Abs(value);
            
            int hours = (int)positiveValue;
            // Rounding can reach 60: 1.999 gives hours 1 and minutes 60, which the TimeSpan
            // constructor carries over to 2:00.
            int minutes = (int)Math.Round((positiveValue - hours) * 60);

            return new TimeSpan(hours, minutes, 0);
        }
        public static string HoursFromDouble(double value)
        {
            TimeSpan timeSpan = TimespanFromDouble(value);

            // TotalHours keeps hours past a day: 25.5 gives "25:30".
            return $"{Math.Floor(timeSpan.TotalHours)}:{timeSpan.Minutes:00}";
        }

        public static string EntityNumberFromInt(int value)
        {
            //Als er niets in het veld staat, dan altijd 00.000.000 tonen
            var result = value.ToString("D8");
            // 1234567 pads to "01234567" and splits 2-3-3 into "01.234.567".
            return result.Substring(0, 2) + "." + result.Substring(2, 3) + "." + result.Substring(5, 3);
        }

        public static string HourStringFromTimeSpan(TimeSpan? timeSpan)
        {
            if (timeSpan.HasValue)
            {
                // Only the hour component is used, so 26 h 5 min shows as "2:05", unlike
                // HoursFromDouble.
                return string.Format("{0}:{1}", timeSpan.Value.Hours, timeSpan.Value.Minutes.ToString().PadLeft(2, '0'));
            }

            return "";
        }

        public static int? IntFromEntityNumberString(string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                //'.' verwijderen en wat overblijft is een int
                var valueWithoutspaces = value.Replace(".", string.Empty);
                int i = 0;
                // "01.234.567" becomes "01234567" and parses to 1234567.
                var success = Int32.TryParse(valueWithoutspaces, out i);

                // Zero, negative or unparsable input yields null, so "00.000.000" maps to null
                // rather than 0.
                if (i > 0 && success)
                {
                    return i;
                }
            }
            return null;
        }
    }
}
