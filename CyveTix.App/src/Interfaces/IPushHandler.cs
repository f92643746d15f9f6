/*
 * Contract for a push notification provider: it registers and unregisters with a hub path and
 * access key, turns notifications on or off, turns a push payload into a StartupNavigation, and
 * decides whether to show a banner and where tapping it leads. It also supplies what the settings
 * screen needs: a title, an icon, a settings view-model type and flags.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CyveTix.App.Models;
using Xamarin.Forms;

namespace CyveTix.App.Interfaces
{
	public interface IPushHandler
	{
        bool ShouldShowBanner(string id);

        string Name { get; }

		void EnableNotifications(bool enable);

		/// <summary>
		/// The push identifier is an object, so each platform can pass its own token type.
		/// </summary>
		Task<bool> Registration(object pushIdentifier, string hubPath, string hubSharedAccessKey);

        void Unregister(string hubPath, string hubSharedAccessKey);

		StartupNavigation ProcessPush(object pushData);

		/// <summary>
		/// Returns a bool, so the caller knows whether the banner's type and linked id led to
		/// navigation.
		/// </summary>
		bool NavigateFromBanner(string type, string linkedId);

        bool IsNotificationsEnabled { get; }

        string NotificationsTitle { get; }

		Stream Icon { get; }

		Type SettingsViewModelType { get; }

        bool IsPushEnabled { get; }

		bool IsAdvancedPushEnabled { get; }

        bool ShowAsToggleInSettings { get; }
	}
}
