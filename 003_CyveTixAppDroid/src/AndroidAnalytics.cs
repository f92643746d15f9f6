using CyveTix.App.Constants;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Models.Operational;
using Xamarin.Forms;

namespace CyveTix.App.Droid
{
	/// <summary>
	/// Every member is an empty body, so analytics calls are accepted and discarded; callers get no
	/// error and nothing is recorded or sent.
	/// </summary>
	public class AndroidAnalytics : IAnalytics
	{
		public void Initialize(string analyiticsId, string displayName, string version)
		{
		}

		public void SetupSynergyServer(string internalUse, string secure, string wifi, string authType, string serverVersion, string compGuid)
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

		public void SendException(string error, bool fatal)
		{
		}
	}
}
