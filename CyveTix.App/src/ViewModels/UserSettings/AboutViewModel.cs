/*
 * Backs the About screen. On initialization it copies the display name and version from the
 * injected application info into bindable properties, and it exposes translated labels, two SVG
 * icon streams and four commands. The What's New command sends an analytics event and navigates to
 * the version history view model. The EULA and privacy commands each send an event, load an HTML
 * page through FileReader, and open the web viewer with that page and a translated title, keeping
 * IsLoading raised meanwhile. The vendor link command opens a fixed address in the browser.
 */
using System;
using System.IO;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.App.ViewModels.WebViewer;
using CyveTix.Helpers;

namespace CyveTix.App.ViewModels.UserSettings
{
	public class AboutViewModel : BaseViewModel, IAboutViewModel
	{
		private readonly INavigationService _navigationService;
		private readonly ICoreApplicationInfo _applicationInfo;
		private string _appName;
		private string _appVersion;

		public string AppName
		{
			get => _appName;
			set => SetProperty(ref _appName, value);
		}

		public string AppVersion
		{
			get => _appVersion;
			set => SetProperty(ref _appVersion, value);
		}

		public string EulaText => Translator.Translate("41550", "End User License Agreement");

		public string PrivacyStatementText => Translator.Translate("41646", "Privacy Statement");

		public string WhatsNewText => Translator.Translate("35419", "Version Information");

		public string PoweredBy => Translator.TranslateToDo("Powered by");

		public ICommand CalvetroLinkCommand { get; }

		/// <summary>
		/// Both icon properties call SvgIconLoader.GetStream again on every read instead of holding
		/// a stream in a field.
		/// </summary>
		public Stream CalvetroLogo => SvgIconLoader.GetStream(CoreIcons.CalvetroLogo);

		public Stream LinkIcon => SvgIconLoader.GetStream(CoreIcons.Hyperlink);

		public AboutViewModel(INavigationService navigationService, ICoreApplicationInfo applicationInfo)
		{
			// Every SendEvent call in the handlers below passes this value as the screen name.
			AnalyticsScreenName = "About";

			WhatsNewCommand = new Command(HandleWhatsNewCommand);
			EulaCommand = new Command(HandleEulaCommand);
			PrivacyStatementCommand = new Command(HandlePrivacyStatementCommand);
			CalvetroLinkCommand = new Command(HandleCalvetroLinkCommand);

			_applicationInfo = applicationInfo;
			_navigationService = navigationService;
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();

			AppName = _applicationInfo.AppDisplayName;
			AppVersion = _applicationInfo.Version;
			// Cleared only after AppName and AppVersion are filled, so the loaded page already
			// shows both values.
			IsLoading = false;
		}

		/// <summary>
		/// Hands the fixed vendor address to Xamarin.Essentials Browser; unlike the other three
		/// handlers, this one sends no analytics event.
		/// </summary>
		private async void HandleCalvetroLinkCommand()
		{
			await Browser.OpenAsync("https://www.vendor.example/");
		}

		public ICommand WhatsNewCommand { get; }

		private async void HandleWhatsNewCommand()
		{
			AnalyticsCore.SendEvent(AnalyticsScreenName, "VersionHistoryTapped");
			await _navigationService.NavigateTo<IVersionHistoryViewModel>();
		}

		public ICommand EulaCommand { get; }

		private async void HandleEulaCommand()
		{
			// Raised before the file read, so the busy state covers both loading the EULA and the
			// navigation; it drops at the end only once NavigateTo has completed.
			IsLoading = true;

			AnalyticsCore.SendEvent(AnalyticsScreenName, "EulaTapped");
			var eulaPage = FileReader.LoadEula(_applicationInfo);

			// The HTML-string constructor always sets ShowTitle to true, so the web viewer
			// displays the translated title passed here.
			await _navigationService.NavigateTo<IWebViewerViewModel>(
				new WebViewerNavigationParameter(eulaPage, Translator.Translate("41550", "End User License Agreement")));

			IsLoading = false;
		}

		public ICommand PrivacyStatementCommand { get; }

		private async void HandlePrivacyStatementCommand()
		{
			IsLoading = true;

			AnalyticsCore.SendEvent(AnalyticsScreenName, "PrivacyStatementTapped");
			var privacyStatementPage = FileReader.LoadPrivacyStatement(_applicationInfo);

			await _navigationService.NavigateTo<IWebViewerViewModel>(
				new WebViewerNavigationParameter(privacyStatementPage, Translator.Translate("41646", "Privacy Statement")));
			IsLoading = false;
		}
	}
}
