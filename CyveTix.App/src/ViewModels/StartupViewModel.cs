/*
 * Runs the app's startup screen. Each time the view appears, it connects to the server, retrying
 * and asking the user if that fails. It then initializes the local database and image engine, and
 * either opens the PIN unlock screen or loads server info, user info, translations and server
 * settings, reusing copies cached in settings less than a day old. After loading, it configures
 * analytics, may warn about a time-zone mismatch, builds the menu and picks the home view model.
 * Then it forces PIN creation, shows the shell and replays any pending startup navigation, or
 * keeps the what's-new panel up until OK is pressed.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DryIoc;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.App.ViewModels.Pin;
using CyveTix.App.ViewModels.UserSettings;
using CyveTix.DataSources;
using CyveTix.DataSources.DataModels;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Helpers.Collections;
using CyveTix.Models;
using CyveTix.Repositories.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using Color = Xamarin.Forms.Color;
using Command = CyveTix.App.Helpers.Command;

namespace CyveTix.App.ViewModels
{
	public class StartupViewModel : BaseViewModel, IStartupViewModel
	{
		private readonly INavigationService _navigationService;
		private readonly ISystemInfoRepository _systemInfoRepository;
		private readonly ISettingsDataSource _settingsDataSource;
		private readonly ISynergyConnection _synergyConnection;
		private readonly ISqlDataSource _sqlDataSource;
		private readonly IApplicationInfo _applicationInfo;
		private readonly IImageEngine _imageEngine;
		private readonly IReachability _reachability;

		public string WelcomeLabel => Translator.NonTranslate("Welcome");
		public string WhatsNewLabel => Translator.Translate("42212", "What's new");
		public string OkButtonLabel => Translator.Translate("9830", "Ok");
		/// <summary>
		/// Static, so it is shared by every instance. It is set to true in the constructor and to
		/// false when a connection attempt throws, when no user name is known, or when loading
		/// fails.
		/// </summary>
		public static bool IsScannerEnabled { get; set; }

		private string _mUserName;
		public string UserName
		{
			get => _mUserName;
			set
			{
				if (string.Equals(_mUserName, value, StringComparison.Ordinal))
				{
					return;
				}

				_mUserName = value;
				OnPropertyChanged(nameof(UserName));
			}
		}

		private Xamarin.Forms.ImageSource _userImage;
		public Xamarin.Forms.ImageSource UserImage
		{
			get => _userImage;
			set
			{
				if (Equals(_userImage, value))
				{
					return;
				}

				_userImage = value;
				OnPropertyChanged(nameof(UserImage));
			}
		}

		private bool _isOkButtonEnabled;
		public bool IsOkButtonEnabled
		{
			get => _isOkButtonEnabled;
			set
			{
				if (_isOkButtonEnabled == value)
				{
					return;
				}

				_isOkButtonEnabled = value;
				OnPropertyChanged(nameof(IsOkButtonEnabled));
			}
		}

		private Color _okButtonColor;
		public Color OkButtonColor
		{
			get => _okButtonColor;
			set
			{
				if (_okButtonColor == value)
				{
					return;
				}

				_okButtonColor = value;
				OnPropertyChanged(nameof(OkButtonColor));
			}
		}

		private bool _isDataLoading;
		public bool IsDataLoading
		{
			get => _isDataLoading;
			set
			{
				if (_isDataLoading == value)
				{
					return;
				}

				_isDataLoading = value;
				OnPropertyChanged(nameof(IsDataLoading));
			}
		}

		/// <summary>
		/// Has no backing field; bindings refresh only because the IsWhatsNewVisible setter also
		/// raises this name.
		/// </summary>
		public bool NotIsWhatsNewVisible => !IsWhatsNewVisible;

		private bool _isWhatsNewVisible;
		public bool IsWhatsNewVisible
		{
			get => _isWhatsNewVisible;
			set
			{
				if (_isWhatsNewVisible == value)
				{
					return;
				}

				_isWhatsNewVisible = value;
				OnPropertyChanged(nameof(NotIsWhatsNewVisible));
				OnPropertyChanged(nameof(IsWhatsNewVisible));
			}
		}

		private string _whatsNewVersion;

		public string WhatsNewVersion
		{
			get => _whatsNewVersion;
			set
			{
				if (string.Equals(_whatsNewVersion, value, StringComparison.Ordinal))
				{
					return;
				}

				_whatsNewVersion = value;
				OnPropertyChanged(nameof(WhatsNewVersion));
			}
		}

		private ObservableCollection<VersionDetail> _whatsNewDetail;

		public ObservableCollection<VersionDetail> WhatsNewDetails
		{
			get => _whatsNewDetail;
			set
			{
				if (Equals(_whatsNewDetail, value))
				{
					return;
				}

				_whatsNewDetail = value;
				OnPropertyChanged(nameof(WhatsNewDetails));
			}
		}

		public ICommand OkCommand { get; }

		public StartupViewModel(INavigationService navigationService, ISystemInfoRepository systemInfoRepository,
			ISettingsDataSource settingsDataSource, ISynergyConnection synergyConnection, ISqlDataSource sqlDataSource,
			IApplicationInfo applicationInfo, IImageEngine imageEngine, IReachability reachability)
		{
			_navigationService = navigationService;
			_systemInfoRepository = systemInfoRepository;
			_settingsDataSource = settingsDataSource;
			_synergyConnection = synergyConnection;
			_sqlDataSource = sqlDataSource;
			_applicationInfo = applicationInfo;
			_imageEngine = imageEngine;
			_reachability = reachability;
			IsScannerEnabled = true;
			IsDataLoading = true;

			IsWhatsNewVisible = false;
			OkButtonColor = CalvetroColors.NeutralMedium;

			// Only the first history entry is considered. Visibility comes from
			// Utilities.IsVersionHigher comparing the last seen version with that entry. With an
			// empty history the panel stays hidden and WhatsNewVersion stays null.
			var whatsNew = _applicationInfo.VersionHistory.FirstOrDefault();

			if (whatsNew != null)
			{
				IsWhatsNewVisible = Utilities.IsVersionHigher(_settingsDataSource.LastSeenWhatsNewVersion, whatsNew.VersionNumber);
				WhatsNewVersion = whatsNew.VersionNumber;
				WhatsNewDetails = new ObservableCollection<VersionDetail>(whatsNew.Details);
			}

			OkCommand = new Command(HandleOkCommand);

			BackgroundImageName = "bg_welcome.jpg";
			// Relies on the Xamarin.Forms implicit conversion from string to ImageSource.
			UserImage = "aboutlogo.png";
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();

			// IsLoading is separate from IsDataLoading, which stays true until OnViewLoaded
			// reaches its end.
			IsLoading = false;
		}

		protected override void OnViewIsAppearing(object sender, EventArgs e)
		{
			base.OnViewIsAppearing(sender, e);

			// OnViewLoaded is async void, so this returns at its first await, and the whole
			// startup sequence runs again on every appearance.
			OnViewLoaded();
		}

		/// <summary>
		/// Returns true when startup may continue. After a failed first attempt, offline-capable
		/// apps proceed at once. Others try up to five more times, one second apart, skipping the
		/// call while Connectivity reports no internet, then ask the user. With no internet
		/// throughout, the dialog appears after about five seconds.
		/// </summary>
		private async Task<bool> TryCreateConnection(bool allowOffline)
		{
			var success = false;
			var message = string.Empty;

			try
			{
				var result = await CreateConnection(allowOffline);

				message = result.ErrorMessage;
				success = result.Result;
			}
			catch (Exception ex)
			{
				IsScannerEnabled = false;
				message = ex.Message;
			}

			if (!success)
			{
				if (allowOffline)
				{
					return true;
				}

				for (var attempt = 1; attempt <= 5; attempt++)
				{
					if (Connectivity.NetworkAccess != NetworkAccess.Internet)
					{
						// Replaces any earlier error so the dialog shows the connectivity text
						// instead.
						message = "Oops!Looks like you have limited connectivity.";
						success = false;
					}
					else
					{
						try
						{
							if ((await CreateConnection(allowOffline)).Result)
							{
								return true;
							}
						}
						catch (Exception ex)
						{
							message = ex.Message;
						}
					}

					await Task.Delay(TimeSpan.FromSeconds(1));
				}

				message += "\n Do you want to retry?";
				var answer = await Utilities.ShowDialog("", message, "Yes", "No");
				if (answer)
				{
					// Yes starts the whole sequence over, so each retry costs up to six more
					// attempts.
					return await TryCreateConnection(allowOffline);
				}
				else
				{
					// No leaves startup for the account screen. The false result tells
					// OnViewLoaded to stop.
					_navigationService.SetSinglePage<ISynergyAccountViewModel>();
					return false;
				}
			}

			return success;
		}

		/// <summary>
		/// Chooses the connection kind from settings. Demo skips the ping entirely. Authority and
		/// ClientId both set select a token connection: the Auth0 kind when WaadResource is blank,
		/// otherwise WAAD. Anything else uses user name, password and the configured scheme.
		/// Exceptions from the create calls reach TryCreateConnection's catch. The ping's error
		/// message is returned even when success stays true.
		/// </summary>
		private async Task<ConnectionResult> CreateConnection(bool allowOffline)
		{
			var success = false;
			var message = string.Empty;

			if (_settingsDataSource.UseDemo)
			{
				_synergyConnection.CreateDemoConnection(
					new UserAgentBuilder(_applicationInfo.AppDisplayName, _applicationInfo.Version));
				success = true;
			}
			else
			{
				if (!string.IsNullOrWhiteSpace(_settingsDataSource.Authority) && !string.IsNullOrWhiteSpace(_settingsDataSource.ClientId))
				{
					// waad token authority
					if (string.IsNullOrWhiteSpace(_settingsDataSource.WaadResource))
					{
						await _synergyConnection.CreateAuth0Connection(
							_settingsDataSource.SynergyAddress,
							_settingsDataSource.Authority,
							_settingsDataSource.Credentials.UserName,
							_settingsDataSource.Credentials.Password,
							_settingsDataSource.ClientId,
							_settingsDataSource.AllowSelfSignedCertificates,
							new UserAgentBuilder(_applicationInfo.AppDisplayName, _applicationInfo.Version));

						success = true;
					}
					else
					{
						// aad token authority
						await _synergyConnection.CreateWAADConnection(
							_settingsDataSource.SynergyAddress,
							_settingsDataSource.Authority,
							_settingsDataSource.Credentials.UserName,
							_settingsDataSource.Credentials.Password,
							_settingsDataSource.ClientId,
							_settingsDataSource.WaadResource,
							_settingsDataSource.AllowSelfSignedCertificates,
							new UserAgentBuilder(_applicationInfo.AppDisplayName, _applicationInfo.Version));

						success = true;
					}
				}
				else
				{
					_synergyConnection.CreateConnection(
						_settingsDataSource.SynergyAddress,
						_settingsDataSource.Credentials.UserName,
						_settingsDataSource.Credentials.Password,
						_settingsDataSource.AllowSelfSignedCertificates,
						new UserAgentBuilder(_applicationInfo.AppDisplayName, _applicationInfo.Version),
						_settingsDataSource.AuthenticationScheme);
					success = true;
				}

				var connected = true;

				try
				{
					connected = await CheckPingAsync(_settingsDataSource.SynergyAddress);
				}
				catch (Exception ex)
				{
					message = ex.Message;
					connected = false;
				}

				// A failed or throwing ping is ignored when offline startup is allowed. Example:
				// ping times out with allowOffline true gives success true plus the ping's
				// message.
				if (!connected && !allowOffline)
				{
					success = false;
				}
			}

			return new ConnectionResult(success, message);
		}

		/// <summary>
		/// Only PingStatus.Success counts; every other status yields false, and exceptions
		/// propagate to the caller.
		/// </summary>
		private async Task<bool> CheckPingAsync(string url)
		{
			var result = await _systemInfoRepository.PingAsync(url, new UserAgentBuilder(_applicationInfo.AppDisplayName, _applicationInfo.Version));

			if (result.Status == PingStatus.Success)
			{
				return true;
			}

			return false;
		}

		private async void OnViewLoaded()
		{
			// A false result has already navigated to the account screen. Stopping here leaves
			// IsDataLoading true and the OK button disabled.
			if (! await TryCreateConnection(_applicationInfo.AllowOfflineStartup))
			{
				return;
			}

			// The database and image engine are initialized only once the connection step has
			// succeeded or been waived, and before the PIN check.
			await _sqlDataSource.InitializeDatabase();

			await _imageEngine.Initialize();

			// Uses the cached settings copy of UserInfo so a name can show before any fetch. It is
			// called again after a fresh fetch.
			SetWelcomeText();

			// With a PIN stored but not yet unlocked, the modal PIN screen takes over. Everything
			// below, including the final OK-button state, is skipped in this pass.
			if (!string.IsNullOrEmpty(_settingsDataSource.PINCode) && !_applicationInfo.IsPinUnlocked)
			{
				_navigationService.SetModalNavigationPage<IWelcomePinViewModel>(new PinNavigationParameter(PinScreenMode.EnterApp));
				return;
			}

			var app = (CalvetroApplication)Application.Current;

			var lastStartupDate = _settingsDataSource.LastStartupDate;
			// Cached data is copied only while less than a day has passed since the stored startup
			// time. Example: 23 hours later the cache is copied; at exactly 24 hours CompareTo
			// returns 0, so the timestamp is renewed and nothing is copied. Within the day the
			// timestamp is not renewed.
			if (lastStartupDate.HasValue)
			{
				var now = DateTime.Now;

				// Reuse the cached login data and settings for one day.
				if (now.CompareTo(lastStartupDate.Value.AddDays(1)) < 0)
				{
					// User info is reused only if a social id lookup was already tried. Otherwise
					// nothing is copied, and the fetch below runs when ApplicationInfo holds none.
					if (_settingsDataSource.UserInfo != null && _settingsDataSource.UserInfo.HasTriedRetrievingSocialId)
					{
						_applicationInfo.UserInfo = _settingsDataSource.UserInfo;
					}

					if (_settingsDataSource.ServerInfo != null)
					{
						_applicationInfo.ServerInfo = _settingsDataSource.ServerInfo;
					}

					if (_settingsDataSource.SynergySettings != null)
					{
						_applicationInfo.SynergySettings = _settingsDataSource.SynergySettings;
					}
				}
				else
				{
					_settingsDataSource.LastStartupDate = DateTime.Now;
				}
			}
			else
			{
				_settingsDataSource.LastStartupDate = DateTime.Now;
			}

			try
			{
				// Without a user name the account screen opens. Execution still continues to push
				// registration and the final flags.
				if (string.IsNullOrEmpty(_synergyConnection.Credentials?.UserName))
				{
					IsScannerEnabled = false;
					_navigationService.SetSinglePage<ISynergyAccountViewModel>();
				}
				else
				{
					if (_applicationInfo.ServerInfo == null)
					{
						// Each fetched value goes into both settings, which feed the one-day
						// cache, and ApplicationInfo.
						var serverInfo = await _systemInfoRepository.GetServerInfo();
						_settingsDataSource.ServerInfo = serverInfo;
						_applicationInfo.ServerInfo = serverInfo;
					}

					if (_applicationInfo.UserInfo == null)
					{
						// Needs ServerInfo.ServerVersion, so server info must be loaded first.
						var userInfo = await _systemInfoRepository.GetUserInfo(_applicationInfo.ServerInfo.ServerVersion);
						_settingsDataSource.UserInfo = userInfo;
						_applicationInfo.UserInfo = userInfo;
						SetWelcomeText();
					}

					// Must follow the user info load. The translated messages shown further down
					// depend on it.
					await _systemInfoRepository.InitialiseTranslations(_applicationInfo.UserInfo.Language);

					if (_applicationInfo.SynergySettings == null)
					{
						// Queries each Key/Value pair in SynergySettingsToRetrieve and merges the
						// results by Name, with later values winning. Example: if two queries
						// return a setting named X with values 1 and then 2, the collection holds
						// one X with value 2.
						_applicationInfo.SynergySettings = new SynergySettingsCollection();

						foreach (var setting in _applicationInfo.SynergySettingsToRetrieve)
						{
							var settings = await _systemInfoRepository.GetSynergySettings(setting.Key, setting.Value);

							foreach (var item in settings)
							{
								if (!_applicationInfo.SynergySettings.Contains(item.Name))
								{
									_applicationInfo.SynergySettings.Add(item);
								}
								else
								{
									_applicationInfo.SynergySettings[item.Name].Value = item.Value;
								}
							}
						}

						_settingsDataSource.SynergySettings = _applicationInfo.SynergySettings;
					}

					// Needs ServerInfo, which the steps above guarantee is set or has thrown.
					SetupAnalytics();

					// Despite the variable name, this is the device's standard UTC offset in
					// minutes, ignoring daylight saving (a UTC+1 zone gives 60). It is compared
					// directly with UserInfo.Timezone.
					var currentServerTimeZoneOffset = TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes;

					// The flag is set only after a mismatch is shown. Matching offsets leave it
					// false, so the check repeats on later startups.
					if (!_settingsDataSource.TimeZoneCheckShown)
					{
						if (_applicationInfo.UserInfo.Timezone.HasValue)
						{
							if (_applicationInfo.UserInfo.Timezone.Value != currentServerTimeZoneOffset)
							{
								await Utilities.ShowMessage(Translator.Translate("646", "Time zone"), Translator.Translate("41832", "The timezone of your device is different than the one in Calvetro Synergy Enterprise.This will cause time differences in appointments and activities."));
								_settingsDataSource.TimeZoneCheckShown = true;
							}
						}
					}

					_applicationInfo.BuildMenu();

					// The home view is the NavigationMenuItem whose Identifier equals StartupView,
					// else the first NavigationMenuItem. First throws when the menu has none,
					// which the outer catch turns into the account screen.
					if (_applicationInfo.HomeViewModel == null)
					{
						var home = _applicationInfo.Menu.FirstOrDefault(
							x => x is NavigationMenuItem && ((NavigationMenuItem)x).Identifier.Equals(_settingsDataSource.StartupView)) as NavigationMenuItem;

						if (home != null)
						{
							_applicationInfo.HomeViewModel = home.ViewModelType;
						}
						else
						{
							var firstItem = _applicationInfo.Menu.First(x => x is NavigationMenuItem) as NavigationMenuItem;
							_applicationInfo.HomeViewModel = firstItem.ViewModelType;
						}
					}

					// PIN creation is forced only outside demo mode, when the server enforces PINs
					// and none is stored.
					if (!_settingsDataSource.UseDemo && _applicationInfo.ServerInfo.PinEnforced && string.IsNullOrEmpty(_settingsDataSource.PINCode))
					{
						await Utilities.ShowMessage(Translator.Translate("41812", "Your system administrator requires you to set a PIN for this app."));
						_navigationService.SetNavigationPage<IInputPinViewModel>(new PinNavigationParameter(PinScreenMode.CreatePin));
					}
					else if (!IsWhatsNewVisible)
					{
						// The lambda runs on the main thread. A pending startup navigation first
						// opens the first stack entry from the menu, then either an entity or
						// PageToShow as a page or popup depending on the resolved type.
						Device.BeginInvokeOnMainThread(async () =>
						{
							_navigationService.SetShellPage();

							if (app.StartupNavigation != null)
							{
								try
								{
									if (app.StartupNavigation.NavigationStack != null && app.StartupNavigation.NavigationStack.Count > 0)
									{
										var item = app.StartupNavigation.NavigationStack.FirstOrDefault();
										await _navigationService.NavigateFromMenu(item.Page);
									}

									if (!string.IsNullOrEmpty(app.StartupNavigation.EntityToShow))
									{
										await _navigationService.NavigateToEntity<object>(app.StartupNavigation.EntityToShow, app.StartupNavigation.Parameter);
									}
									else if (IoC.Container.Resolve(app.StartupNavigation.PageToShow) is BaseViewModel)
									{
										await _navigationService.NavigateTo(app.StartupNavigation.PageToShow, app.StartupNavigation.Parameter);
									}
									else if (IoC.Container.Resolve(app.StartupNavigation.PageToShow) is BasePopupViewModel)
									{
										_navigationService.ShowPopUp(app.StartupNavigation.PageToShow, null, app.StartupNavigation.Parameter);
									}

								}
								catch (Exception)
								{
									await Utilities.ShowMessage(Translator.Translate("43415", "Oops something went wrong"));
								}

								// Cleared even after a failure, so a pending navigation is
								// replayed at most once.
								app.StartupNavigation = null;
							}
						});
					}
				}

				// A push identifier stored in settings is used only when the app does not have one
				// yet.
				if (app.PushIdentifier == null && _settingsDataSource.PushIdentifier != null)
				{
					app.PushIdentifier = _settingsDataSource.PushIdentifier;
				}

				app.Initialized = true;
				app.RegisterPush();
			}
			catch (Exception ex)
			{
				IsScannerEnabled = false;
				await Utilities.ShowErrorMessage(ex.Message);
				_navigationService.SetSinglePage<ISynergyAccountViewModel>();
			}

			// Reached after both the success and error paths of the try. It switches OkButtonColor
			// from NeutralMedium to PieckGreenMedium.
			IsDataLoading = false;
			IsOkButtonEnabled = true;
			OkButtonColor = CalvetroColors.PieckGreenMedium;
			app.Initialized = true;
		}

		/// <summary>
		/// Records the shown version as seen, which the constructor's IsVersionHigher check reads
		/// on later startups, then shows the shell.
		/// </summary>
		private void HandleOkCommand()
		{
			_settingsDataSource.LastSeenWhatsNewVersion = WhatsNewVersion;
			_navigationService.SetShellPage();
		}

		/// <summary>
		/// Reads the settings copy of UserInfo, not ApplicationInfo's. UserName changes only when
		/// ResourceId is non-zero and FullName is non-empty.
		/// </summary>
		private void SetWelcomeText()
		{
			var userInfo = _settingsDataSource.UserInfo;
			if (userInfo != null
				&& userInfo.ResourceId != 0
				&& !string.IsNullOrEmpty(userInfo.FullName))
			{
				UserName = userInfo.FullName;
			}
		}

		/// <summary>
		/// Picks the analytics property from the connection URL in this order: demo host suffix,
		/// development and test hosts, a custom property from ApplicationInfo, then the default.
		/// Initialize runs before SetupSynergyServer.
		/// </summary>
		private void SetupAnalytics()
		{
			var url = _synergyConnection.Url;
			var customAnalyticsProperty = _applicationInfo.AnalyticsProperty;
			if (url.EndsWith("demo.hosted.example"))
			{
				Analytics.Initialize("YOUR_DEMO_ANALYTICS_PROPERTY_ID", _applicationInfo.AppDisplayName, _applicationInfo.Version);
			}
			else if (url.StartsWith("http://devserver.example") || url.StartsWith("https://devserver.example") || url.StartsWith("https://mobiletest.example"))
			{
				Analytics.Initialize("YOUR_ANALYTICS_PROPERTY_ID", _applicationInfo.AppDisplayName, _applicationInfo.Version);
			}
			else if (!string.IsNullOrWhiteSpace(customAnalyticsProperty))
			{
				Analytics.Initialize(customAnalyticsProperty, _applicationInfo.AppDisplayName, _applicationInfo.Version);
			}
			else
			{
				Analytics.Initialize("YOUR_ANALYTICS_PROPERTY_ID", _applicationInfo.AppDisplayName, _applicationInfo.Version);
			}

			var kernelHosted = "No";
			// The hosted flag is Yes for the hosted-domain suffix and the development hosts. The
			// test host counts as not hosted.
			if (url.EndsWith("hosted.example") || url.StartsWith("http://devserver.example") || url.StartsWith("https://devserver.example"))
			{
				kernelHosted = "Yes";
			}

			var httpsSynergy = url.StartsWith("https") ? "Yes" : "No";
			// Only Wi-Fi reachability reports Yes, so a cellular connection reports No.
			var connected = _reachability.GetNetworkStatus() == NetworkStatus.ReachableWithWifi ? "Yes" : "No";
			var authentication = _synergyConnection.AuthenticationScheme;
			// Invariant culture keeps the version text independent of the device's number format.
			var versionNumber = _applicationInfo.ServerInfo.ServerVersion.ToString(CultureInfo.InvariantCulture);
			var companyGuid = _applicationInfo.ServerInfo.CompanyGuid;

			Analytics.SetupSynergyServer(kernelHosted, httpsSynergy, connected, authentication,
				versionNumber, companyGuid);
		}
	}
}
