/*
 * Satisfies the IAnalytics contract on Android with members that keep no state between calls, so
 * calls need no particular order.
 */
using CyveTix.App.Constants;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using Xamarin.Forms;

namespace CyveTix.App.Droid
{
	/// <summary>
	/// Every member is an empty body, so analytics calls are accepted and discarded; callers get no
	/// error and nothing is recorded or sent.
	/// </summary>
	public class AndroidAnalytics : IAnalytics
	{
		/// <summary>
		/// None of the IDs, display name or version are stored, so the other members do not depend
		/// on this having run first.
		/// </summary>
		public void Initialize(string iOSAnalyticsId, string androidAnalyticsId, string uwpAnalyticsId, string displayName, string version)
		{
		}

		/// <summary>
		/// The server and theme details are dropped, not kept for later events.
		/// </summary>
		public void SetupSynergyServer(string internalUse, string secure, string wifi, string authType, string serverVersion, string systemTheme, string appTheme)
		{
		}

		public void SetupEOLServer(string wifi, string serverVersion, string systemTheme, string appTheme)
		{
		}

		public void RegisterCompany(string companyId)
		{
		}

		public void SendScreen(string screenName)
		{
		}

		public void SendEvent(string category, string action, string label, long value)
		{
		}

		public void SendTiming(string category, string variable, string label, long duration)
		{
		}

		public void SendTimingAPI(string uri, string responseTimeAPI, string responseTimeComplete)
		{
		}

		/// <summary>
		/// The exceptions passed to these overloads are neither rethrown nor logged, so nothing
		/// here reports them.
		/// </summary>
		public void SendException(string error, bool fatal)
		{
		}

		public void SendException(System.Exception exception, string className, string methodName, string label = null)
		{
		}

		public void SendException(System.Exception exception, string methodName, string fileName, int lineNumber, string label = null)
		{
		}

		/// <summary>
		/// The user and division IDs are not retained.
		/// </summary>
		public void SetUserId(string userId, string divisionId)
		{
		}
	}
}
