/*
 * Analytics contract. Initialize takes an analytics id for each of the three platforms plus the
 * display name and version. SetupSynergyServer and SetupEOLServer record the server context as
 * strings. Screens, events, timings, API timings and exceptions are then reported by separate
 * calls.
 */
using System;

namespace CyveTix.DataSources.Interfaces;

public interface IAnalytics
{
    void Initialize(string iOSAnalyticsId, string androidAnalyticsId, string uwpAnalyticsId, string displayName, string version);

    void SetupSynergyServer(string internalUse, string secure, string wifi, string authType, string serverVersion, string systemTheme, string appTheme);

    void SetupEOLServer(string wifi, string serverVersion, string systemTheme, string appTheme);

    void RegisterCompany(string companyId);

    void SendScreen(string screenName);

    void SendEvent(string category, string action, string label, long value);

    void SendTiming(string category, string variable, string label, long duration);

    void SendTimingAPI(string uri, string responseTimeAPI, string responseTimeComplete);

    /// <summary>
    /// The two SendException overloads differ by their trailing int lineNumber, and in both the
    /// label defaults to null.
    /// </summary>
    void SendException(Exception exception, string className, string methodName, string label = null);

    void SendException(Exception exception, string methodName, string fileName, int lineNumber, string label = null);

    /// <summary>
    /// Sets the user and the division together in one call.
    /// </summary>
    void SetUserId(string userId, string divisionId);
}
