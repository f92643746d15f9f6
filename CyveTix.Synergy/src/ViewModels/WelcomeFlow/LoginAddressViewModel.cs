/*
 * Drives the screen where the user supplies a server address by typing it, scanning a QR code or
 * dropping a configuration file. A typed address goes through VerifySynergyUrl. That method checks
 * the URL form, pings the server through CheckPingAsync and, on success, navigates to the
 * credentials screen with the address, any username and the authentication scheme the ping
 * reported. Scanned and dropped content both go through DeserializeData. It parses JSON into
 * SynergyQR and then either navigates straight to OAuth login or fills the address and username
 * and runs the same verification. A shared _busy flag makes a command do nothing while another
 * handler has it set, and the save, QR and drop handlers stop with a message when the network is
 * reported unreachable.
 */
using CyveTix.Repositories.Interfaces;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Synergy.DataSources;
using Xamarin.Forms;
using CyveTix.Helpers;
using CyveTix.App.Constants;
using CyveTix.Synergy.Interfaces;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using DryIoc;
using CyveTix.DataSources;
using CyveTix.DataSources.DataModels;
using CyveTix.DataSources.Interfaces;
using Xamarin.Essentials;
using Permissions = Xamarin.Essentials.Permissions;

namespace CyveTix.Synergy.ViewModels.WelcomeFlow
{
    public class LoginAddressViewModel : BaseViewModel, ILoginAddressViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly ISystemInfoRepository _systemInfoRepository;
        private readonly ISettingsDataSource _settingsDataSource;
        private readonly IApplicationInfo _applicationInfo;
        private readonly IReachability _reachability;
        /// <summary>
        /// Written by CheckPingAsync only when a ping returns Ok, then copied into the credentials
        /// parameter; it is null until the first successful ping.
        /// </summary>
        private string _authenticationScheme;
        /// <summary>
        /// Set only by DeserializeData, so a typed address with no earlier scan or drop passes null
        /// as the username.
        /// </summary>
        private string _username;
        /// <summary>
        /// Shared by the help, save, QR and drop handlers: each handler does nothing while another
        /// has set it.
        /// </summary>
        private bool _busy;

        public LoginAddressViewModel(
            INavigationService navigationService,
            ISystemInfoRepository systemInfoRepository,
            ISettingsDataSource settingsDataSource,
            IApplicationInfo applicationInfo,
            IReachability reachability)
        {
            _navigationService = navigationService;
            _systemInfoRepository = systemInfoRepository;
            _settingsDataSource = settingsDataSource;
            _applicationInfo = applicationInfo;
            _reachability = reachability;

            // The unboxing cast throws if this resource is missing or is not a bool.
            if ((bool)Application.Current.Resources["ShowWallpaperInSpecialScreens"])
            {
                base.BackgroundImageName = "bg_welcome.jpg";
            }

            // The drag-and-drop area is shown only when the runtime platform is UWP.
            IsDragDropVisible = Device.RuntimePlatform.Equals("UWP");

            IsSaveButtonEnabled = true;
            IsLoginLoadingVisible = false;
            // The accent colour marks the button as ready; VerifySynergyUrl switches it to
            // NeutralMedium while it works and restores it at the end.
            SaveButtonColor = (Color)Application.Current.Resources["AccentColor"];
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            IsLoading = false;

            // The 'as' cast yields null for any other application type, and the '?.' then skips
            // unregistering push.
            var app = Application.Current as CalvetroApplication;
            app?.UnregisterPush();

            OrVisible = true;
            QRBlockVisible = true;
        }

        public override void OnOrientationChanged(Orientation orientation)
        {
            // The logo is hidden only for a phone in landscape; for example, a tablet in landscape
            // still shows it.
            LogoIsVisible = orientation != Orientation.Landscape || Device.Idiom != TargetIdiom.Phone;
        }

        private bool _logoIsVisible;

        public bool LogoIsVisible
        {
            get => _logoIsVisible;

            set => SetValue(ref _logoIsVisible, value);
        }

        public string PageTitle => Translator.NonTranslate("Synergy Address");
        public string QRText => Translator.NonTranslate("You can use the QR code scanner to quickly log in. You can find the QR code in your Calvetro Synergy Enterprise environment: Personal preferences > Mobile tab.");
        public string QRButtonText => Translator.NonTranslate("Use QR Code");
        public string SaveButtonText => Translator.NonTranslate("Continue");
        public string UrlPlaceholder => Translator.NonTranslate("Type the Synergy address here");
        public string DragDropLabel => Translator.NonTranslate("Drag and Drop a file here");
        public string DragDropSubLabel => Translator.NonTranslate("You can download a configuration file from Synergy Enterprise: Module System > Setup > Mobile Apps > Settings > Synergy Login");
        public string LoginLoadingText => Translator.NonTranslate("Trying to connect to server.");
        public string OrText => Translator.NonTranslate("Or");

        public Stream SaveIcon => SvgIconLoader.GetStream(CoreIcons.ArrowRight);

        private Color _saveButtonColor;

        public Color SaveButtonColor
        {
            get => _saveButtonColor;

            set => SetValue(ref _saveButtonColor, value);
        }

        private bool _isSaveButtonEnabled;

        public bool IsSaveButtonEnabled
        {
            get => _isSaveButtonEnabled;

            set => SetValue(ref _isSaveButtonEnabled, value);
        }

        private bool _isLoginLoadingVisible;

        public bool IsLoginLoadingVisible
        {
            get => _isLoginLoadingVisible;

            set => SetValue(ref _isLoginLoadingVisible, value);
        }

        private string _synergyAddress;

        public string SynergyAddress
        {
            get => _synergyAddress;

            set
            {
                // Ordinal comparison, so an identical string raises no PropertyChanged, while a
                // change in case does.
                if (string.Equals(_synergyAddress, value, StringComparison.Ordinal))
                {
                    return;
                }

                _synergyAddress = value;
                OnPropertyChanged(nameof(SynergyAddress));
            }
        }

        private bool _isDragDropVisible;

        public bool IsDragDropVisible
        {
            get => _isDragDropVisible;

            set => SetValue(ref _isDragDropVisible, value);
        }

        public Stream QRIcon => SvgIconLoader.GetStream(CoreIcons.QRCode);

        public Stream HelpIcon => SvgIconLoader.GetStream(CoreIcons.CircleHelp);
        private bool _qrBlockVisible;

        public bool QRBlockVisible
        {
            get => _qrBlockVisible;

            set => SetValue(ref _qrBlockVisible, value);
        }

        private bool _orVisible;

        public bool OrVisible
        {
            get => _orVisible;

            set => SetValue(ref _orVisible, value);
        }

        #region HelpCommand

        public ICommand HelpCommand => new Command(HandleHelpCommand);

        private void HandleHelpCommand()
        {
            // ShowFlyout is called synchronously, so _busy is set and cleared within this one
            // call.
            if (!_busy)
            {
                _busy = true;

                _navigationService.ShowFlyout<ICredentialsHelpViewModel>(null);

                _busy = false;
            }
        }

        #endregion

        #region SaveCommand

        public ICommand SaveCommand => new Command(HandleSaveCommand);

        private async void HandleSaveCommand()
        {
            if (!_busy)
            {
                _busy = true;

                // Reachability is checked before any URL work, so no verification starts without a
                // network.
                if (_reachability.GetNetworkStatus() == NetworkStatus.NotReachable)
                {
                    await Utilities.ShowMessage(Translator.Translate("4467", "Error"), Translator.Translate("42072", "You don't have an internet connection."));
                    _busy = false;
                    return;
                }

                // VerifySynergyUrl is async void, so control returns here at its first await and
                // _busy is cleared while the ping may still be running.
                VerifySynergyUrl();

                _busy = false;
            }
        }

        #endregion

        #region QRCommand

        public ICommand QRCommand => new Command(HandleQRCommand);

        protected async void HandleQRCommand()
        {
            if (!_busy)
            {
                _busy = true;
                if (_reachability.GetNetworkStatus() != NetworkStatus.NotReachable)
                {
                    // The permission is requested only when it is not already granted, so the
                    // system prompt appears only when needed.
                    var cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();

                    if (cameraStatus != PermissionStatus.Granted)
                    {
                        cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();
                    }

                    // Denied and Disabled show the same message; any other status that is not
                    // Granted shows nothing and no scanner opens.
                    if (cameraStatus == PermissionStatus.Denied)
                    {
                        await Utilities.ShowMessage(Translator.NonTranslate("To be able to scan the QR code with the device, we will need camera permissions. Please provide permissions in Device->Settings->App"));
                    }

                    if (cameraStatus == PermissionStatus.Disabled)
                    {
                        await Utilities.ShowMessage(Translator.NonTranslate("To be able to scan the QR code with the device, we will need camera permissions. Please provide permissions in Device->Settings->App"));
                    }

                    if (cameraStatus == PermissionStatus.Granted)
                    {
                        try
                        {
                            // The cast to the concrete CustomScanViewModel is needed to set
                            // Callback; if the container returns another implementation, no
                            // scanner is shown.
                            var scanViewModel = IoC.Container.Resolve<ICustomScanViewModel>();
                            var scan = scanViewModel as CustomScanViewModel;
                            if (scan != null)
                            {
                                // The popup is closed before the scanned text is parsed, so any
                                // navigation that DeserializeData starts happens with the scanner
                                // gone.
                                scan.Callback = result =>
                                {
                                    try
                                    {
                                        scan.ClosePopup();
                                        // DeserializeData catches its own exceptions and passes
                                        // them to Utilities.HandleException; this catch covers
                                        // failures before that, such as a null result here or an
                                        // error from ClosePopup.
                                        DeserializeData(result.ToString());
                                    }
                                    catch
                                    {
                                        Utilities.ShowMessage(Translator.NonTranslate("You are trying to use a non-valid QR Code"));
                                    }
                                };
                                _navigationService.ShowPopUp<ICustomScanViewModel>(scan);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                else
                {
                    await Utilities.ShowMessage(Translator.Translate("4467", "Error"), Translator.Translate("42072", "You don't have an internet connection."));
                }

                // Cleared once the popup is shown, not when the scan finishes, since the scan
                // result arrives later through the callback.
                _busy = false;
            }
        }

        #endregion

        #region DropCommand

        public ICommand DropCommand => new Command<string>(HandleDropCommand);

        private async void HandleDropCommand(string content)
        {
            if (!_busy)
            {
                _busy = true;

                if (_reachability.GetNetworkStatus() != NetworkStatus.NotReachable)
                {
                    try
                    {
                        // The dropped content is expected to be the same JSON text that a QR code
                        // carries.
                        DeserializeData(content);
                    }
                    catch (Exception)
                    {
                        await Utilities.ShowMessage(Translator.NonTranslate("This is an invalid file"));
                    }
                }
                else
                {
                    await Utilities.ShowMessage(Translator.Translate("4467", "Error"), Translator.Translate("42072", "You don't have an internet connection."));
                }

                _busy = false;
            }
        }

        #endregion

        /// <summary>
        /// Locks the Save button, validates the address, pings the server and routes on the result.
        /// Every branch falls through to the final three lines, which give back the button and hide
        /// the loading text.
        /// </summary>
        private async void VerifySynergyUrl()
        {
            IsSaveButtonEnabled = false;
            IsLoginLoadingVisible = true;
            SaveButtonColor = (Color)Application.Current.Resources["NeutralMedium"];

            if (!string.IsNullOrWhiteSpace(SynergyAddress))
            {
                if (Uri.TryCreate(Utilities.CleanUpUrl(SynergyAddress), UriKind.Absolute, out var uriResult)
                    && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps))
                {
                    var status = await CheckPingAsync(uriResult.AbsoluteUri);

                    switch (status)
                    {
                        case PingStatus.Ok:
                            // Username is whatever DeserializeData last stored, or null when the
                            // address was only typed.
                            var parameter = new LoginCredentialParameter
                            {
                                Username = _username,
                                SynergyUrl = uriResult.AbsoluteUri,
                                AuthenticationScheme = _authenticationScheme
                            };

                            await _navigationService.NavigateTo<ILoginCredentialViewModel>(parameter);
                            break;
                        // This status means the server needs the QR-based login, so the user is
                        // pointed to the QR button instead of navigating.
                        case PingStatus.NeedForDeveloper:
                            await Utilities.ShowMessage("Auth", "It appears you are using FID, please use the QR button to continue the login process.");
                            break;
                        // Reached for Unavailable, AuthenticationNotSupported, and
                        // UriCertificateNotValid when the user declined to connect anyway.
                        default:
                            await Utilities.ShowMessage(Translator.NonTranslate("Error"), Translator.NonTranslate("Server could not be reached or does not support Basic or Windows Authentication maybe use QR?."));
                            break;
                    }
                }
                else
                {
                    await Utilities.ShowMessage(Translator.NonTranslate("Error"), Translator.NonTranslate("The Synergy address that is provided is not a valid url."));
                }
            }
            else
            {
                await Utilities.ShowMessage(Translator.NonTranslate("Error"), Translator.NonTranslate("The Synergy address may not be empty."));
            }

            // Restores the ready state after every outcome, including after navigation has already
            // been started.
            SaveButtonColor = (Color)Application.Current.Resources["AccentColor"];
            IsSaveButtonEnabled = true;
            IsLoginLoadingVisible = false;
        }

        private async void DeserializeData(string content)
        {
            // Both values are cleared first, so content that fails to parse leaves the address and
            // username empty rather than holding old values.
            SynergyAddress = string.Empty;
            _username = string.Empty;

            try
            {
                // The text "null" deserialises to a null result, and reading ClientID then throws
                // into the catch below.
                var result = JsonConvert.DeserializeObject<SynergyQR>(content);

                // The checks are ordered: ClientID, Authority and WaadResource all set selects
                // IsWAAD. ClientID and Authority set but WaadResource empty falls to the IsAuth0
                // branch below. Anything else is treated as a plain address and username.
                if (!string.IsNullOrEmpty(result.ClientID) && !string.IsNullOrEmpty(result.Authority) && !string.IsNullOrEmpty(result.WaadResource))
                {
                    var OAuthParam = new OAuthLoginParameter
                    {
                        SynergyUrl = result.SynergyUrl,
                        ClientId = result.ClientID,
                        Authority = result.Authority,
                        WAADResource = result.WaadResource,
                        RedirectUri = result.SynergyUrl,
                        IsAuth0 = false,
                        IsWAAD = true,
                    };

                    // BeginInvokeOnMainThread queues the navigation on the UI thread and returns
                    // at once, so the return below runs before the navigation happens.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await _navigationService.NavigateTo<IOAuthLoginViewModel>(OAuthParam);
                    });
                    return;
                }

                if (!string.IsNullOrEmpty(result.ClientID) && !string.IsNullOrEmpty(result.Authority))
                {
                    var OAuthParam = new OAuthLoginParameter
                    {
                        SynergyUrl = result.SynergyUrl,
                        ClientId = result.ClientID,
                        Authority = result.Authority,
                        WAADResource = result.WaadResource,
                        RedirectUri = result.SynergyUrl,
                        IsAuth0 = true,
                        IsWAAD = false
                    };

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await _navigationService.NavigateTo<IOAuthLoginViewModel>(OAuthParam);
                    });
                    return;
                }

                // The address and username set here are read by VerifySynergyUrl when it runs from
                // the UI-thread queue, and are passed on in the credentials parameter.
                SynergyAddress = result.SynergyUrl;
                this._username = result.Username;

                Device.BeginInvokeOnMainThread(VerifySynergyUrl);
            }
            catch (Exception ex)
            {
                // Any parse or property failure in this method ends here, after SynergyAddress and
                // _username have already been emptied.
                await Utilities.HandleException(ex);
            }
        }

        /// <summary>
        /// Pings the URL with a user agent built from the app's name and version and maps the
        /// result. On an invalid certificate it asks the user whether to connect anyway. A yes
        /// enables self-signed certificates and pings again, so a repeat certificate failure asks
        /// again. Any status not listed throws ArgumentOutOfRangeException.
        /// </summary>
        private async Task<PingStatus> CheckPingAsync(string url)
        {
            var ping = await _systemInfoRepository.PingAsync(url, new UserAgentBuilder(_applicationInfo.AppDisplayName, _applicationInfo.Version));

            switch (ping.Status)
            {
                case PingStatus.Ok:
                    _authenticationScheme = ping.AuthenticationScheme;
                    return ping.Status;
                case PingStatus.UriCertificateNotValid:
                    var message = Translator.NonTranslate("The certificate for this server is invalid. You might be connecting to a server that is pretending to be " +
                                    $"{url}" +
                                   " which could put your confidential information at risk. Would you like to connect to the server anyway?");

                    // The dialog has an empty title; when it does not return true, the status is
                    // handed back unchanged and VerifySynergyUrl shows its generic error.
                    if (!await Utilities.ShowDialog("", message, Translator.NonTranslate("Yes"), Translator.NonTranslate("No")))
                    {
                        return ping.Status;
                    }

                    // Set on the settings data source before the retry, so the second ping runs
                    // with self-signed certificates allowed.
                    _settingsDataSource.AllowSelfSignedCertificates = true;
                    return await CheckPingAsync(url);
                case PingStatus.Unavailable:
                case PingStatus.AuthenticationNotSupported:
                case PingStatus.NeedForDeveloper:
                    return ping.Status;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
