/*
 * Login screen of the welcome flow, built on SynergyAccountBase, which supplies the shared
 * services and the save logic. It adds labels, an address check before saving, a help flyout and
 * demo mode. Demo mode needs a network connection, marks the first run and the latest what's-new
 * version as seen, creates a demo connection and hands off to the startup screen.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Repositories.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using IApplicationInfo = CyveTix.App.Models.IApplicationInfo;
using Command = CyveTix.App.Helpers.Command;

namespace CyveTix.App.ViewModels.WelcomeFlow
{
	public class CredentialsViewModel : SynergyAccountBase, ICredentialsViewModel
	{
		private readonly IReachability _reachability;

		private string _mPageTitle;
		public string PageTitle
		{
			get => _mPageTitle;
			set
			{
				if (string.Equals(_mPageTitle, value, StringComparison.Ordinal))
				{
					return;
				}

				_mPageTitle = value;
				OnPropertyChanged(nameof(PageTitle));
			}
		}

		public string SaveButtonText => Translator.NonTranslate("Login");
		public string SynergyAddressText => Translator.NonTranslate("Synergy URL");
		public string UsernameText => Translator.NonTranslate("Username");
		public string PasswordText => Translator.NonTranslate("Password");
		public string DemoButtonText => Translator.NonTranslate("Use Demo");

		public string OrText => Translator.NonTranslate("or");

		public Stream QRIcon => SvgIconLoader.GetStream(CoreIcons.QRCode);
		public Stream HelpIcon => SvgIconLoader.GetStream(CoreIcons.CircleHelp);

		public CredentialsViewModel(INavigationService navigationService, ISettingsDataSource settingsDataSource,
			ISynergyConnection synergyConnection, ISystemInfoRepository systemInfoRepository, IApplicationInfo applicationInfo, IReachability reachability,
			IDeveloperSettingsDataSource developerSettings) : base(navigationService, settingsDataSource, synergyConnection,
			systemInfoRepository, applicationInfo, developerSettings)
		{
			// Throws on a null reachability, since demo mode consults it on every use.
			_reachability = reachability ?? throw new ArgumentNullException(nameof(reachability));
			_alwaysShowScanner = true;

			PageTitle = Translator.NonTranslate("Synergy Account");
			AnalyticsScreenName = "SynergyAddress";
			BackgroundImageName = "bg_welcome.jpg";

			UseDemoCommand = new Command(HandleUseDemoCommand);
			SaveCommand = new Command(HandleSaveCommand);
			HelpCommand = new Command(HandleHelpCommand);
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();

			IsLoading = false;
		}
		/// <summary>
		/// Returns false only on UWP.
		/// </summary>
		public bool CheckDevice()
		{
			if (Device.RuntimePlatform == "UWP")
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// An address containing the marker string is not saved. It logs an analytics event and
		/// tells the user to install the other app. A null address goes straight to the base save.
		/// </summary>
		protected async void HandleSaveCommand()
		{
			if (SynergyAddress != null && SynergyAddress.Contains("start.exactonline"))
			{
				Analytics.SendEvent(AnalyticsScreenName, "EOL Url entered");
				await Utilities.ShowMessage(
					"Calvetro Online",
					Translator.NonTranslate(
						"It appears you have entered the URL for the Calvetro Online App, please download this app from the app store"));
			}
			else
			{
				base.HandleSaveCommand();
			}
		}

		public ICommand HelpCommand { get; }

		private void HandleHelpCommand()
		{
			NavigationService.ShowFlyout<ICredentialsHelpViewModel>();
		}
		public ICommand UseDemoCommand { get; }

		/// <summary>
		/// Refuses only when reachability reports NotReachable. Any other status proceeds.
		/// </summary>
		private async void HandleUseDemoCommand()
		{
			if (_reachability.GetNetworkStatus() == NetworkStatus.NotReachable)
			{
				await Utilities.ShowMessage(Translator.Translate("42072", "You don't have an internet connection."));
			}
			else
			{
				SettingsDataSource.UseDemo = true;
				SettingsDataSource.FirstRunShown = true;

				// Stores the latest version as seen, the same value the startup screen's OK
				// command stores, so demo users skip the what's-new panel.
				var lastVersionNumber = ApplicationInfo.VersionHistory.FirstOrDefault()?.VersionNumber;
				if (lastVersionNumber != null)
				{
					SettingsDataSource.LastSeenWhatsNewVersion = lastVersionNumber;
				}

				SynergyConnection.CreateDemoConnection(new UserAgentBuilder(ApplicationInfo.AppDisplayName, ApplicationInfo.Version));
				// The startup screen connects again. Because UseDemo is now set, its connection
				// step creates the demo connection and skips the ping.
				NavigationService.SetSinglePage<IStartupViewModel>();
			}
		}
	}
}
