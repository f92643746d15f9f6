/*
 * Backs a sign-in screen: it holds the server address, credentials and OAuth fields bound to the
 * view, and turns them into a saved connection. Input arrives by typing, from a developer preset
 * list, from a dropped configuration file or from a scanned QR code. The last two go through
 * DeserializeData, which either opens the OAuth login page or fills in the address and username.
 * Saving runs HandleSaveCommand, which cleans the URL and calls ChangeUrl. ChangeUrl pings the
 * server through CheckPingAsync, which stores the authentication scheme that ChangeUrl later
 * needs, then checks the server version and persists settings before opening the startup page.
 * IsAuthZero and IsWaad pick the login mode and feed AltLogin.
 */
using CyveTix.Models;
using CyveTix.Repositories.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveTix.DataSources;
using CyveTix.DataSources.DataModels;
using CyveTix.DataSources.Interfaces;
using CyveTix.Synergy.DataSources;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.App.Helpers;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Essentials;
using CyveTix.Synergy.Interfaces;
using CyveTix.App;
using CyveTix.App.ViewModels;
using CyveTix.Synergy.Helpers;
using DryIoc;
using CyveTix.Synergy.ViewModels.WelcomeFlow;

namespace CyveTix.Synergy.ViewModels
{
    /// <summary>
    /// Shared base for sign-in view models. CancelCommand and SaveCommand are left null here;
    /// derived classes can assign them through their protected setters, using the protected
    /// handlers below.
    /// </summary>
    public class SynergyAccountBase : BaseViewModel
    {
        /// <summary>
        /// Services shared with derived classes. Navigation is used both for the OAuth login page
        /// and for the startup page after a successful save.
        /// </summary>
        protected readonly INavigationService NavigationService;
        protected readonly ISettingsDataSource SettingsDataSource;
        protected readonly IDeveloperSettingsDataSource DeveloperSettings;
        protected readonly ISynergyConnection SynergyConnection;
        protected readonly ISystemInfoRepository SystemInfoRepository;
        protected readonly IApplicationInfo ApplicationInfo;

        /// <summary>
        /// Last value chosen from the developer preset list. Its setter fills the form fields
        /// before storing it.
        /// </summary>
        private string _developerSelectedURL;
        /// <summary>
        /// When true, CheckDevice reports a scanner on any platform, which also turns off drag and
        /// drop.
        /// </summary>
        protected bool _alwaysShowScanner;
        /// <summary>
        /// Maps preset names to server addresses. DeveloperSelectedURL reads it for named presets,
        /// and ChangeUrl checks whether a saved URL is already one of its values.
        /// </summary>
        private readonly Dictionary<string, string> _developerPresetURLs;
        /// <summary>
        /// Scheme reported by the last successful ping. CheckPingAsync writes it and ChangeUrl
        /// passes it to the basic connection, so the ping has to run first.
        /// </summary>
        private string _authenticationScheme;
        private bool _isFIDCheckVisible;

        public SynergyAccountBase(
            INavigationService navigationService,
            ISettingsDataSource settingsDataSource,
            ISynergyConnection synergyConnection,
            ISystemInfoRepository systemInfoRepository,
            IApplicationInfo applicationInfo,
            IDeveloperSettingsDataSource developerSettings)
        {
            NavigationService = navigationService;
            SettingsDataSource = settingsDataSource;
            SynergyConnection = synergyConnection;
            SystemInfoRepository = systemInfoRepository;
            ApplicationInfo = applicationInfo;

            UrlOrUsernameChangedCommand = new Command(HandleUrlOrUsernameChangedCommand);
            QRCommand = new Command(HandleQRCommand);
            DropCommand = new Command<string>(HandleDropCommand);
            Auth0Command = new Command(HandleAuth0Command);
            WaadCommand = new Command(HandleWaadCommand);
            FileCommand = new Command(HandleFileCommand);
            FidCheckBoxCommand = new Command(HandleFidCheckBoxCommand);
            // On UWP this turns the checkbox on, and its setter then calls HandleFileCommand, so
            // the file view starts visible there. Other platforms start with all three mode flags
            // off.
            IsFIDCheckVisible = Device.RuntimePlatform.Equals(Device.UWP);
        }

        private bool _isAuthZero = false;
        public bool IsAuthZero
        {
            get => _isAuthZero;
            set
            {
                if (_isAuthZero == value)
                {
                    return;
                }

                _isAuthZero = value;
                // AltLogin is derived from this flag, so its bindings are notified as well.
                RaisePropertyChanged(nameof(AltLogin));
                RaisePropertyChanged(nameof(IsAuthZero));
            }
        }

        private bool _isWaad = false;
        public bool IsWaad
        {
            get => _isWaad;
            set
            {
                if (_isWaad == value)
                {
                    return;
                }

                _isWaad = value;
                // Same as for IsAuthZero: AltLogin depends on this flag too.
                RaisePropertyChanged(nameof(AltLogin));
                RaisePropertyChanged(nameof(IsWaad));
            }
        }

        private bool _isFIDOptionsVisible = false;
        public bool IsFIDOptionsVisible
        {
            get => _isFIDOptionsVisible;
            set
            {
                if (_isFIDOptionsVisible == value)
                {
                    return;
                }

                _isFIDOptionsVisible = value;
                RaisePropertyChanged(nameof(IsFIDOptionsVisible));
            }
        }
        public bool IsFIDCheckVisible
        {
            get => _isFIDCheckVisible;
            set
            {
                if (_isFIDCheckVisible == value) return;
                _isFIDCheckVisible = value;
                RaisePropertyChanged(nameof(IsFIDCheckVisible));

                // Turning the checkbox on switches to file mode; turning it off leaves the current
                // mode as it is.
                if (value)
                {
                    HandleFileCommand();
                }
            }
        }

        public string FileLabel => "File".TranslateToDo();

        public string WaadLabel => "WAAD".NonTranslate();

        public string Auth0Label => "Auth0".NonTranslate();

        public string AdvancedLabel => "Advanced".TranslateToDo();

        public string DragDropLabel => "Drag and Drop a file here".TranslateToDo();

        public string DragDropSubLabel => "You can download a configuration file from Synergy Enterprise: Module System > Setup > Mobile Apps > Settings > Synergy Login".TranslateToDo();

        public string ClientIdLabel => "ClientId".TranslateToDo();

        public string AuthorityLabel => "Authority".TranslateToDo();

        public string ResourceLabel => "Resource".TranslateToDo();

        /// <summary>
        /// True for either OAuth mode. The plain username and password form uses neither flag.
        /// </summary>
        public bool AltLogin => (IsAuthZero || IsWaad);

        private string _aixResource;
        /// <summary>
        /// Backed by _aixResource. Its presence is what ChangeUrl and DeserializeData use to tell
        /// WAAD from the Auth0 mode, since both need ClientID and Authority.
        /// </summary>
        public string WaadResource
        {
            get => _aixResource;
            set
            {
                if (string.Equals(_aixResource, value, StringComparison.Ordinal))
                {
                    return;
                }

                _aixResource = value;
                RaisePropertyChanged(nameof(WaadResource));
            }
        }

        private string _synergyAddress;
        public string SynergyAddress
        {
            get => _synergyAddress;
            set
            {
                if (string.Equals(_synergyAddress, value, StringComparison.Ordinal))
                {
                    return;
                }

                _synergyAddress = value;
                RaisePropertyChanged(nameof(SynergyAddress));
            }
        }

        private string _authority;
        public string Authority
        {
            get => _authority;
            set
            {
                if (string.Equals(_authority, value, StringComparison.Ordinal))
                {
                    return;
                }

                _authority = value;
                RaisePropertyChanged(nameof(Authority));
            }
        }

        private string _clientID;
        public string ClientID
        {
            get => _clientID;
            set
            {
                if (string.Equals(_clientID, value, StringComparison.Ordinal))
                {
                    return;
                }

                _clientID = value;
                RaisePropertyChanged(nameof(ClientID));
            }
        }

        private string _username;
        public string Username
        {
            get => _username;
            set
            {
                if (string.Equals(_username, value, StringComparison.Ordinal))
                {
                    return;
                }

                _username = value;
                RaisePropertyChanged(nameof(Username));
            }
        }

        /// <summary>
        /// Cleared by HandleUrlOrUsernameChangedCommand when the address or username changes, so an
        /// old password is not kept for a new server or user.
        /// </summary>
        private string _password;
        public string Password
        {
            get => _password;
            set{
                if (string.Equals(_password, value, StringComparison.Ordinal))
                {
                    return;
                }

                _password = value;
                RaisePropertyChanged(nameof(Password));
            }
        }

        private List<string> _developerURLs;
        public List<string> DeveloperURLs
        {
            get => _developerURLs;
            set
            {
                // List does not override Equals, so this compares references: a new list with the
                // same items still raises the change.
                if (Equals(DeveloperURLs, value))
                {
                    return;
                }

                _developerURLs = value;
                RaisePropertyChanged(nameof(DeveloperURLs));
            }
        }

        /// <summary>
        /// Computed on each read from the platform and _alwaysShowScanner.
        /// </summary>
        public bool IsScannerEnabled => CheckDevice();

        private bool _isFileVisible = false;
        public bool IsFileVisible
        {
            get => _isFileVisible;
            set
            {
                if (_isFileVisible == value)
                {
                    return;
                }

                _isFileVisible = value;
                RaisePropertyChanged(nameof(IsFileVisible));
            }
        }

        /// <summary>
        /// Drag and drop is offered exactly when the scanner is not.
        /// </summary>
        public bool IsDragDropEnabled => !IsScannerEnabled;

        /// <summary>
        /// Example: on Android CheckDevice is true, drag and drop is off and the height is 0. On
        /// UWP without _alwaysShowScanner the height is 100.
        /// </summary>
        public int DragDropEnabledHeight => GetDragDropEnabledHeight();

        public string DeveloperSelectedURL
        {
            get => _developerSelectedURL;
            set
            {
                if (string.Equals(_developerSelectedURL, value, StringComparison.Ordinal))
                {
                    return;
                }
                // Demo credentials are cleared only when both still match the demo values, so
                // credentials the user typed survive a preset change.
                if (!string.IsNullOrWhiteSpace(Username) && Username.Equals("CRM") && !string.IsNullOrWhiteSpace(Password) && Password.Equals("demo"))
                {
                    Username = Password = "";
                }
                // OAuth fields are reset before every preset, so a resource left from an earlier
                // WAAD choice cannot make ChangeUrl treat a later preset as WAAD.
                ClientID = string.Empty;
                Authority = string.Empty;
                WaadResource = string.Empty;

                // The three named presets fill the address and credentials. Other names found in
                // _developerPresetURLs set only the address, and any other text is taken as the
                // address itself.
                if (value.Equals("Demo"))
                {
                    SynergyAddress = _developerPresetURLs[value];
                    Username = "CRM";
                    Password = "demo";
                }
                else if (value.Equals("Auth0"))
                {
                    SynergyAddress = _developerPresetURLs[value];
                    Password = "<password>";
                    ClientID = "<auth0-client-id>";
                    Authority = "https://auth.example";
                }
                else if (value.Equals("WAAD"))
                {
                    SynergyAddress = _developerPresetURLs[value];
                    Username = "user@tenant.example";
                    Password = "<password>";
                    ClientID = "<waad-client-id>";
                    Authority = "https://login.microsoftonline.com/<tenant-id>/";
                    WaadResource = "https://resource.example/synergy/";
                }
                else if (_developerPresetURLs.ContainsKey(value))
                {
                    SynergyAddress = _developerPresetURLs[value];
                }
                else
                {
                    SynergyAddress = value;
                }

                // Stored after the fields are filled, so listeners to this property see the form
                // already updated.
                _developerSelectedURL = value;
                RaisePropertyChanged(nameof(DeveloperSelectedURL));
            }
        }

        public ICommand Auth0Command { get; }

        /// <summary>
        /// Each mode handler sets all three flags, so only one of the Auth0, WAAD or file views is
        /// shown at a time.
        /// </summary>
        private void HandleAuth0Command()
        {
            IsAuthZero = true;
            IsWaad = false;
            IsFileVisible = false;
        }

        public ICommand FidCheckBoxCommand { get; }

        private void HandleFidCheckBoxCommand()
        {
            // Toggles the extra options each time the checkbox command runs.
            IsFIDOptionsVisible = !IsFIDOptionsVisible;
        }

        public ICommand WaadCommand { get; }

        private void HandleWaadCommand()
        {
            IsAuthZero = false;
            IsWaad = true;
            IsFileVisible = false;
        }

        public ICommand FileCommand { get; }

        private void HandleFileCommand()
        {
            IsAuthZero = false;
            IsWaad = false;
            IsFileVisible = true;
        }

        private ICommand _dropCommand;
        public ICommand DropCommand
        {
            get => _dropCommand;
            protected set
            {
                if (Equals(_dropCommand, value))
                {
                    return;
                }

                _dropCommand = value;
                RaisePropertyChanged(nameof(DropCommand));
            }
        }

        /// <summary>
        /// Dropped file content is handled the same way as a scanned QR code.
        /// </summary>
        private void HandleDropCommand(string content)
        {
            try
            {
                DeserializeData(content);
            }
            catch (Exception)
            {
                Utilities.ShowMessage("This is an invalid file");
            }
        }

        private ICommand _qrCommand;
        public ICommand QRCommand
        {
            get => _qrCommand;
            protected set
            {
                if (Equals(_qrCommand, value))
                {
                    return;
                }

                _qrCommand = value;
                RaisePropertyChanged(nameof(QRCommand));
            }
        }

        /// <summary>
        /// Asks for camera permission only when it is not already granted. A denial shows an
        /// explanation, and any status other than Granted ends here without scanning.
        /// </summary>
        protected async void HandleQRCommand()
        {
            var cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (cameraStatus != PermissionStatus.Granted)
            {
                cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();
            }

            if (cameraStatus == PermissionStatus.Denied)
            {
                await Utilities.ShowMessage(Translator.NonTranslate("To be able to scan the QR code with the device, we will need camera permissions. Please provide permissions in Device->Settings->App"));
            }

            if (cameraStatus == PermissionStatus.Granted)
            {
                try
                {
                    // Resolved from the container on each tap. If it is not a CustomScanViewModel,
                    // nothing is shown; resolution errors end the command without a message.
                    var scan =
                        Resolver.Resolve<ICustomScanViewModel>(IoC.Container);
                    if (scan is CustomScanViewModel customScan)
                    {
                        // The callback closes the scanner popup before parsing, so an invalid code
                        // is reported over the form.
                        customScan.Callback = result =>
                        {
                            try
                            {
                                customScan.Close();
                                DeserializeData(result.ToString());
                            }
                            catch
                            {
                                Utilities.ShowMessage("You are trying to use a non-valid QR Code");
                            }
                        };
                        NavigationService.ShowPopUp<ICustomScanViewModel>(customScan);
                    }
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        public ICommand UrlOrUsernameChangedCommand { get; }

        /// <summary>
        /// Bound to edits of the address or username. Clearing the password means it has to be
        /// typed again for a different server or account.
        /// </summary>
        public void HandleUrlOrUsernameChangedCommand()
        {
            Password = "";
        }

        private ICommand _cancelCommand;
        public ICommand CancelCommand
        {
            get => _cancelCommand;
            protected set
            {
                if (Equals(_cancelCommand, value))
                {
                    return;
                }

                _cancelCommand = value;
                RaisePropertyChanged(nameof(CancelCommand));
            }
        }

        /// <summary>
        /// Handler for CancelCommand, which this class does not assign itself.
        /// </summary>
        protected void HandleCancelCommand()
        {
            NavigationService.GoBack();
        }

        private ICommand _saveCommand;

        public ICommand SaveCommand
        {
            get => _saveCommand;
            protected set
            {
                if (Equals(_saveCommand, value))
                {
                    return;
                }

                _saveCommand = value;
                RaisePropertyChanged(nameof(SaveCommand));
            }
        }

        protected async void HandleSaveCommand()
        {
            // Logged before validation, so failed attempts are counted too.
            Analytics.SendEvent(AnalyticsScreenName, "SaveTapped");

            // An empty ClientID means basic login, which needs both username and password. OAuth
            // setups skip this check.
            if (string.IsNullOrWhiteSpace(ClientID))
            {
                if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(Password))
                {
                    await Utilities.ShowMessage(Translator.Translate("4467", "Error"), Translator.NonTranslate("Username or password may not be empty."));
                    IsLoading = false;
                    return;
                }
            }

            var url = CleanUpUrl(SynergyAddress);
            // A different server drops the earlier self-signed certificate approval, so
            // CheckPingAsync asks again for the new host.
            if (!url.Equals(SettingsDataSource.SynergyAddress, StringComparison.OrdinalIgnoreCase))
            {
                SettingsDataSource.AllowSelfSignedCertificates = false;
            }
            try
            {
                IsLoading = true;
                // isDemo is false, so ChangeUrl clears the saved connection settings and pings the
                // cleaned URL.
                await ChangeUrl(false, url);
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }
            // Reset after both success and failure, since exceptions are caught above.
            IsLoading = false;
        }

        public int GetDragDropEnabledHeight()
        {
            if (IsDragDropEnabled)
            {
                return 100;
            }

            return 0;
        }

        /// <summary>
        /// Android and iOS always count as scanner devices; other platforms count only when
        /// _alwaysShowScanner is set.
        /// </summary>
        public bool CheckDevice()
        {
            if (_alwaysShowScanner || Device.RuntimePlatform.Equals(Device.Android) || Device.RuntimePlatform.Equals(Device.iOS))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Parses JSON into SynergyQR and picks the login path by which fields are present. Client
        /// id, authority and resource open the OAuth page in WAAD mode. Client id and authority
        /// alone open it in Auth0 mode. Anything else fills the address and username for the basic
        /// form.
        /// </summary>
        public async void DeserializeData(string content)
        {
            // Fields are cleared first so values from an earlier entry do not mix with the new
            // one. Password is not cleared here.
            SynergyAddress = string.Empty;
            Username = string.Empty;
            ClientID = string.Empty;
            Authority = string.Empty;
            WaadResource = string.Empty;

            try
            {
                var qr = JsonConvert.DeserializeObject<SynergyQR>(content);
                // Example: a payload with su, id and ay but no wr skips this branch and takes the
                // next one, with IsAuth0 true.
                if (!string.IsNullOrEmpty(qr.ClientID) && !string.IsNullOrEmpty(qr.Authority) && !string.IsNullOrEmpty(qr.WaadResource))
                {
                    // The server URL doubles as the OAuth redirect URI.
                    OAuthLoginParameter parameter = new OAuthLoginParameter
                    {
                        SynergyUrl = qr.SynergyUrl,
                        ClientId = qr.ClientID,
                        Authority = qr.Authority,
                        WAADResource = qr.WaadResource,
                        RedirectUri = qr.SynergyUrl,
                        IsAuth0 = false,
                        IsWAAD = true
                    };
                    
                    // Navigates to the OAuth login page with these parameters. Nothing is written
                    // to settings here.
                    NavigationService.SetSinglePage<IOAuthLoginViewModel>(parameter);
                }
                else if (!string.IsNullOrEmpty(qr.ClientID) && !string.IsNullOrEmpty(qr.Authority))
                {
                    OAuthLoginParameter parameter = new OAuthLoginParameter
                    {
                        SynergyUrl = qr.SynergyUrl,
                        ClientId = qr.ClientID,
                        Authority = qr.Authority,
                        WAADResource = qr.WaadResource,
                        RedirectUri = qr.SynergyUrl,
                        IsAuth0 = true,
                        IsWAAD = false
                    };

                    NavigationService.SetSinglePage<IOAuthLoginViewModel>(parameter);
                }
                else
                {
                    // Basic login: only the address and username come from the payload, the
                    // password still has to be typed, and file mode is selected.
                    SynergyAddress = qr.SynergyUrl;
                    Username = qr.Username;
                    IsWaad = false;
                    IsAuthZero = false;
                    IsFileVisible = true;
                }
            }
            catch (Exception ex)
            {
                // Malformed JSON ends here and is reported through HandleException, with the
                // fields already cleared.
                await Utilities.HandleException(ex);
            }
        }

        /// <summary>
        /// Only to be used for demo-URL or provide all parameters in url-parameter otherwise
        /// </summary>
        protected async Task ChangeUrl(bool isDemo, string url = "")
        {
            // Counts as the same environment only when both the URL and the username match the
            // saved ones, ignoring case. Only a change of environment is checked against
            // AllowSwitchEnvironment.
            var same = url.Equals(SettingsDataSource.SynergyAddress, StringComparison.OrdinalIgnoreCase) && 
                       Username.Equals(SettingsDataSource?.UserInfo?.UserName, StringComparison.OrdinalIgnoreCase);
            var allowSwitchEnvironment = await ApplicationInfo.AllowSwitchEnvironment();
            if (!same && !allowSwitchEnvironment.Allow)
            {
                await Utilities.ShowMessage(Translator.Translate("4467", "Error"), allowSwitchEnvironment.ErrorMessage);
            }
            else
            {
                // For a real server, the saved address, credentials and OAuth fields are wiped
                // before the ping, so a failed ping or the OAuth return below leaves no earlier
                // connection saved.
                if (!isDemo)
                {
                    SettingsDataSource.SynergyAddress = string.Empty;
                    SettingsDataSource.Credentials = null;
                    SettingsDataSource.Authority = string.Empty;
                    SettingsDataSource.ClientId = string.Empty;
                    SettingsDataSource.WaadResource = string.Empty;
                    SettingsDataSource.RedirectUri = string.Empty;
                }

                SettingsDataSource.AuthenticationScheme = string.Empty;
                SettingsDataSource.TimeZoneCheckShown = false;

                // Demo mode skips the ping and connects with ApplicationInfo.DemoCredentials under
                // the Basic scheme.
                if (isDemo || await CheckPingAsync(url))
                {
                    string authenticationScheme = string.Empty;
                    if (isDemo)
                    {
                        authenticationScheme = "Basic";
                        SynergyConnection.CreateDemoConnection(new UserAgentBuilder(
                            ApplicationInfo.AppDisplayName,
                            ApplicationInfo.Version), ApplicationInfo.DemoCredentials);
                    }
                    else
                    {
                        // The mode is derived again from the fields, not from the button last
                        // pressed. Authority, client id and resource mean WAAD; authority and
                        // client id mean Auth0; anything else is basic.
                        if (!string.IsNullOrEmpty(Authority) && !string.IsNullOrEmpty(ClientID) && !string.IsNullOrEmpty(WaadResource))
                        {
                            IsWaad = true;
                            IsAuthZero = false;
                        }
                        else if (!string.IsNullOrEmpty(Authority) && !string.IsNullOrEmpty(ClientID))
                        {
                            IsWaad = false;
                            IsAuthZero = true;
                        }
                        else
                        {
                            IsWaad = false;
                            IsAuthZero = false;
                        }

                        if (!IsAuthZero && !IsWaad)
                        {
                            // Uses the scheme CheckPingAsync stored during the ping above.
                            SynergyConnection.CreateConnection(url, Username, Password, SettingsDataSource.AllowSelfSignedCertificates, new UserAgentBuilder(
                                    ApplicationInfo.AppDisplayName,
                                    ApplicationInfo.Version), _authenticationScheme);
                            authenticationScheme = _authenticationScheme;
                        }
                        else
                        {
                            OAuthLoginParameter parameter = new OAuthLoginParameter
                            {
                                SynergyUrl = SynergyAddress,
                                ClientId = ClientID,
                                Authority = Authority,
                                WAADResource = WaadResource,
                                RedirectUri = SynergyAddress,
                                IsAuth0 = IsAuthZero,
                                IsWAAD = IsWaad
                            };

                            // OAuth modes hand over to the login page and return, so the server
                            // check and the saving below run only for basic and demo logins.
                            NavigationService.SetSinglePage<IOAuthLoginViewModel>(parameter);
                            return;
                        }
                    }

                    // A null scheme from the ping is stored as empty text.
                    SettingsDataSource.AuthenticationScheme = authenticationScheme ?? "";
                    var serverInfo = await SystemInfoRepository.GetServerInfo();
                    if (serverInfo != null)
                    {
                        // Example: with MinimumVersion 10.5, a server reporting 10.4 is rejected
                        // and one reporting 10.5 or higher is accepted.
                        if (IsServerValid(serverInfo, ApplicationInfo.MinimumVersion))
                        {
                            SettingsDataSource.UseDemo = isDemo;
                            if (!isDemo)
                            {
                                // URLs that are already preset values are not added again through
                                // DeveloperSettings.
                                if (_developerPresetURLs != null && !_developerPresetURLs.ContainsValue(url))
                                {
                                    DeveloperSettings?.AddURL(url);
                                }

                                // Address and credentials are taken from the connection object
                                // rather than from the form.
                                SettingsDataSource.SynergyAddress = SynergyConnection.Url;
                                SettingsDataSource.Credentials = SynergyConnection.Credentials;

                                if (IsWaad)
                                {
                                    SettingsDataSource.Authority = Authority;
                                    SettingsDataSource.ClientId = ClientID;
                                    SettingsDataSource.WaadResource = WaadResource;
                                    SettingsDataSource.RedirectUri = SynergyAddress;
                                    SettingsDataSource.IsWaad = true;
                                }
                                else if (IsAuthZero)
                                {
                                    SettingsDataSource.Authority = Authority;
                                    SettingsDataSource.ClientId = ClientID;
                                    SettingsDataSource.RedirectUri = SynergyAddress;
                                    SettingsDataSource.IsAuthZero = true;
                                }
                                else
                                {
                                    SettingsDataSource.IsAuthZero = false;
                                    SettingsDataSource.IsWaad = false;
                                }
                            }

                            // Local data from the previous server is dropped before the new user
                            // info is loaded, then the app restarts at the startup page.
                            SettingsDataSource.FirstRunShown = true;

                            SystemInfoRepository.ResetDatabase();

                            ApplicationInfo.ResetData();

                            ImageLoader.Clear();

                            // User info is requested for the server version that was just checked.
                            var userInfo = await SystemInfoRepository.GetUserInfo(serverInfo.ServerVersion);
                            SettingsDataSource.UserInfo = userInfo;
                            ApplicationInfo.UserInfo = userInfo;
                            SettingsDataSource.LastStartupDate = null;
                            SettingsDataSource.ServerInfo = serverInfo;
                            ApplicationInfo.ServerInfo = serverInfo;
                            ApplicationInfo.SynergySettings = null;
                            NavigationService.SetSinglePage<IStartupViewModel>();
                        }
                        else
                        {
                            string error = Translator.NonTranslate("Sorry, you are not able to use this App on this Synergy version. " +
                                $"This App only works in combination with the latest version of Calvetro Synergy Enterprise Product Update {ApplicationInfo.MinimumVersion} and above.");
                            await Utilities.ShowMessage(Translator.NonTranslate("Error"), error);
                        }
                    }
                    else
                    {
                        string error = Translator.NonTranslate("Sorry, we have trouble contacting the server!");
                        await Utilities.ShowMessage(Translator.NonTranslate("Error"), error);
                    }
                }
                else
                {
                    // A failed ping is explained by network state: without internet access one
                    // message is shown, otherwise the address is reported as unreachable.
                    var connectivity = Connectivity.NetworkAccess;

                    if (connectivity != NetworkAccess.Internet)
                    {
                        await Utilities.ShowMessage(Translator.Translate("4467", "Error"), Translator.Translate("42072", "You don't have an internet connection."));
                    }
                    else
                    {
                        var message = Translator.TranslateToDo("The Calvetro Synergy Enterprise site could not be reached.") + ". " +
                                      Translator.Translate("37074", "Please check if it was typed correctly");

                        await Utilities.ShowMessage(Translator.Translate("4467", "Error"), message);
                    }
                }
            }
        }

        /// <summary>
        /// Inclusive: a server exactly at the minimum version passes.
        /// </summary>
        private bool IsServerValid(ServerInfo serverInfo, double minimumVersion)
        {
            if (serverInfo.ServerVersion >= minimumVersion)
            {
                return true;
            }
            return false;
        }

        private string CleanUpUrl(string url)
        {
            //Make sure there are no trailing spaces
            url = url.Trim();

            // The "://docs" test stops the cut when "docs" begins the host name.
            if (url.Contains("/docs") && !url.Contains("://docs"))
            {
                url = url.Split(new string[] { "/docs" }, StringSplitOptions.None)[0];
            }

            if (!url.StartsWith("http://") && !url.StartsWith("https://"))
            {
                //Default to https
                url = "https://" + url;
            }

            if (url.EndsWith("/"))
            {
                url = url.Remove(url.Length - 1);
            }

            return url;
        }

        /// <summary>
        /// The ping result decides whether to continue. OK and AllowSelfSigned store the
        /// authentication scheme and succeed. ErrorNotTrusted asks the user. ErrorInvalid and
        /// ErrorUnknown fail and withdraw self-signed approval. Any other status throws.
        /// </summary>
        private async Task<bool> CheckPingAsync(string url)
        {
            var result = await SystemInfoRepository.PingAsync(url, new UserAgentBuilder(
                ApplicationInfo.AppDisplayName,
                ApplicationInfo.Version));

            switch (result.Status)
            {
                case PingStatus.OK:
                case PingStatus.AllowSelfSigned:

                    _authenticationScheme = result.AuthenticationScheme;
                    return true;
                case PingStatus.ErrorNotTrusted:

                    var message = Translator.NonTranslate("The certificate for this server is invalid. You might be connecting to a server " +
                                                          "that is pretending to be " + url + " which could put your confidential information at risk. " +
                                                         "Would you like to connect to the server anyway?");
                    var allowSelfSigned = await Utilities.ShowDialog("", message, Translator.NonTranslate("Yes"), Translator.NonTranslate("No"));
                    if (allowSelfSigned)
                    {
                        //allow
                        SettingsDataSource.AllowSelfSignedCertificates = true;
                        // After approval the ping is repeated with self-signed certificates
                        // allowed; another ErrorNotTrusted would ask again.
                        return await CheckPingAsync(url);
                    }
                    // don't allow => invalid url
                    SettingsDataSource.AllowSelfSignedCertificates = false;
                    return false;
                case PingStatus.ErrorInvalid:
                case PingStatus.ErrorUnknown:
                    SettingsDataSource.AllowSelfSignedCertificates = false;
                    return false;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
