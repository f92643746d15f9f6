using System;
using System.Runtime.CompilerServices;
using CyveTix.App.Helpers;
using CyveTix.Helpers;

namespace Calvetro.FieldService.Helpers
{
    /// <summary>
    /// The field service's own helpers; the shared ones are in CyveTix.App.Helpers.Utilities.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Reports an error that is handled where it happens (a row that could not be stored) to
        /// the analytics, without showing it.
        /// </summary>
        public static void SendExceptionToAnalytics(string message, [CallerMemberName] string memberName = "")
        {
            AnalyticsCore.SendException(new Exception(message), nameof(Utilities), memberName);
        }

        /// <summary>
        /// The title of the list group that an item of the given date falls in: its day.
        /// </summary>
        public static string GroupNameFromDate(DateTime date)
        {
            return DateHelper.DateOnlyFromDate(date);
        }

        /// <summary>
        /// The "last updated" line under a list's header; empty when the list was never fetched.
        /// </summary>
        public static string GetUpdatedStringFromDate(this DateTime? date)
        {
            return date.HasValue ? Translator.Translate("25594", "Date last updated") + ": " + DateHelper.DateTimeFromDate(date) : string.Empty;
        }
    }
}
