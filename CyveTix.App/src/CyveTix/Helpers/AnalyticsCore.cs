/*
 * Forwards each static analytics call to the IAnalytics service, which is resolved from the
 * container at the time of the call. Service is resolved on every access, so a service registered
 * later is used by later calls. Nothing is queued: a call made while the container or the service
 * is missing does nothing. For the same reason, Initialize has an effect only once a service is
 * registered.
 */
using System;
using CyveTix.App;
using CyveTix.DataSources.Interfaces;
using DryIoc;

namespace CyveTix.Helpers
{
    /// <summary>
    /// Static entry to the registered IAnalytics service. Calls made before the container exists,
    /// or without a registered service, are dropped.
    /// </summary>
    public class AnalyticsCore
    {
        /// <summary>
        /// IfUnresolved.ReturnDefault makes DryIoc return null instead of throwing when IAnalytics
        /// is not registered, and a null container also gives null through the ?. operator.
        /// </summary>
        private static IAnalytics Service => IoC.Container?.Resolve<IAnalytics>(IfUnresolved.ReturnDefault);

        public static void SendScreen(string screenName)
        {
            Service?.SendScreen(screenName);
        }

        public static void SendEvent(string category, string action, string label = null, long value = 0)
        {
            Service?.SendEvent(category, action, label, value);
        }

        public static void SendException(Exception exception, string className, string methodName, string label = null)
        {
            Service?.SendException(exception, className, methodName, label);
        }

        /// <summary>
        /// This overload reports the place by method, file name and line number rather than by
        /// class name.
        /// </summary>
        public static void SendException(Exception exception, string methodName, string fileName, int lineNumber, string label = null)
        {
            Service?.SendException(exception, methodName, fileName, lineNumber, label);
        }

        /// <summary>
        /// Starts the analytics service with the keys for the platforms and the app's name and version.
        /// </summary>
        public static void Initialize(string iOSAnalyticsId, string androidAnalyticsId, string uwpAnalyticsId, string displayName, string version)
        {
            Service?.Initialize(iOSAnalyticsId, androidAnalyticsId, uwpAnalyticsId, displayName, version);
        }

        public static void SetupSynergyServer(string internalUse, string secure, string wifi, string authType, string serverVersion, string systemTheme, string appTheme)
        {
            Service?.SetupSynergyServer(internalUse, secure, wifi, authType, serverVersion, systemTheme, appTheme);
        }

        public static void SetupEOLServer(string wifi, string serverVersion, string systemTheme, string appTheme)
        {
            Service?.SetupEOLServer(wifi, serverVersion, systemTheme, appTheme);
        }

        public static void RegisterCompany(string companyId)
        {
            Service?.RegisterCompany(companyId);
        }

        public static void SendTiming(string category, string variable, string label, long duration)
        {
            Service?.SendTiming(category, variable, label, duration);
        }

        public static void SendTimingAPI(string uri, string responseTimeAPI, string responseTimeComplete)
        {
            Service?.SendTimingAPI(uri, responseTimeAPI, responseTimeComplete);
        }

        public static void SetUserId(string userId, string divisionId)
        {
            Service?.SetUserId(userId, divisionId);
        }
    }
}
