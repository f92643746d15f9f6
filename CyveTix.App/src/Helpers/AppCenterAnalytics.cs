/*
 * Forwards the app's analytics calls to App Center, sending named events through Analytics and
 * handled exceptions through Crashes. Initialize starts the SDK with one secret per platform and
 * must run before the other calls can report anything. SetUserId keeps the user and division in
 * static properties that every instance shares, and SetupEOLServer later copies them into its
 * event, so calling it first leaves those two values null. Each event carries its details as a
 * string-to-string dictionary.
 */
using CyveTix.DataSources.Interfaces;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CyveTix.App.Helpers
{
    public class AppCenterAnalytics : IAnalytics
    {
        /// <summary>
        /// Static, so an id set through one instance is visible to every other instance.
        /// </summary>
        private static String _userId { get; set; }
        private static String _divisionId { get; set; }

        public void Initialize(string iOSAnalyticsId, string androidAnalyticsId, string uwpAnalyticsId, string displayName, string version)
        {
            // Builds one secret string of the form "ios=…;uwp=…;android=…;" so the SDK can pick
            // the entry for the platform it runs on.
            AppCenter.Start($"ios={iOSAnalyticsId};uwp={uwpAnalyticsId};android={androidAnalyticsId};", typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Crashes));
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Start");
        }

        /// <summary>
        /// Drops the event when category is null or empty. Otherwise action must not be null,
        /// because StartsWith is called on it.
        /// </summary>
        public void SendEvent(string category, string action, string label, long value)
        {
            if (String.IsNullOrEmpty(category)) return;
            // For example, category "Menu" with action "Open" gives "Menu_Open". Action "MenuOpen"
            // already starts with the category and is kept as it is, so the prefix is not doubled.
            var val = category + "_" + action;
            if (action.StartsWith(category))
            {
                val = action;
            }
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("User Actions", new Dictionary<string,string>() { { "category", category }, { "action", val }, { "label", label }, { "value", value.ToString() } });
        }

        public void SendException(Exception exception, string screenName, string methodName, string label = null)
        {
            var list = new Dictionary<string, string>();

            // Reads the version of the assembly that holds this class, not the caller's assembly.
            var coreVersion = Assembly.GetExecutingAssembly().GetName().Version;
            list.Add("CoreVersion", coreVersion.ToString());
            // Blank or whitespace-only values are left out instead of being sent as empty
            // properties.
            if (!string.IsNullOrWhiteSpace(screenName))
            {
                list.Add("Class", screenName);
            }
            if (!string.IsNullOrWhiteSpace(methodName))
            {
                list.Add("Method", methodName);
            }
            if (!string.IsNullOrWhiteSpace(label))
            {
                list.Add("Label", label);
            }
            Crashes.TrackError(exception, (list.Any()) ? list : null);
        }

        public void SendException(Exception exception, string methodName, string fileName, int lineNumber, string label = null)
        {
            var list = new Dictionary<string, string>();

            var coreVersion = Assembly.GetExecutingAssembly().GetName().Version;
            list.Add("CoreVersion", coreVersion.ToString());
            if (!string.IsNullOrWhiteSpace(methodName))
            {
                list.Add("Method", methodName);
            }
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                list.Add("FileName", fileName);
            }
            // Always added, even when lineNumber is zero.
            list.Add("LineNumber", lineNumber.ToString());

            if (!string.IsNullOrWhiteSpace(label))
            {
                list.Add("Label", label);
            }
            Crashes.TrackError(exception, (list.Any()) ? list : null);
        }

        public void SendScreen(string screenName)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Screen", new Dictionary<string, string>() { { "name", screenName } });
        }

        public void SendTimingAPI(string uri, string responseTimeAPI, string responseTimeComplete)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("API", new Dictionary<string, string>() { { "uri", uri }, { "responseTimeAPI", responseTimeAPI }, { "responseTimeComplete", responseTimeComplete } });
        }

        public void SendTiming(string category, string variable, string label, long duration)
        {
            // Sends the category, label and duration as strings; the variable parameter is not
            // included.
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Metric", new Dictionary<string, string>() { { "category", category }, { "label", label }, { "duration", duration.ToString() } });
        }

        public void SetupEOLServer(String wifi, String serverVersion, String systemTheme, String appTheme)
        {
            // Reports the values last given to SetUserId; both are null if it has not been called
            // yet.
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("StartInfo", new Dictionary<string, string>()
            {
                { "wifi", wifi },
                { "serverVersion", serverVersion },
                { "ThemeSystem", systemTheme },
                { "ThemeApp", appTheme },
                { "userId", _userId },
                { "divisionId", _divisionId },
            });
        }

        public void SetupSynergyServer(String internalUse, String secure, String wifi, String authType, String serverVersion, String systemTheme, String appTheme)
        {
            // Uses the same "StartInfo" event name as SetupEOLServer, but carries a different set
            // of properties and no user or division.
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("StartInfo", new Dictionary<string, string>()
            {
                { "InternalUse", internalUse },
                { "secure", secure },
                { "wifi", wifi },
                { "authType", authType },
                { "serverVersion", serverVersion },
                { "ThemeSystem", systemTheme },
                { "ThemeApp", appTheme },
            });
        }

        public void RegisterCompany(string compGuid)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("CompanyInfo", new Dictionary<string, string>()
            {
                { "compGuid", compGuid },
            });
        }

        public void SetUserId(string userId, string divisionId)
        {
            _userId = userId;
            _divisionId = divisionId;
            // Also sets the user id on the SDK itself, so later App Center data is linked to this
            // user.
            AppCenter.SetUserId(userId);
        }
    }
}
