/*
 * Runs the authorization-code sign-in with PKCE. OnInitialized hooks the view's WebView Navigating
 * event, makes a code verifier and loads the provider's authorize URL. OnNavigating watches for
 * the redirect address carrying a code, cancels that navigation and calls ConnectAsync.
 * ConnectAsync exchanges the code through the connection using the same verifier and checks the
 * server's reachability and version. It then saves the provider settings and the user and server
 * info into both the settings and the application info, and makes the startup page the only page.
 * _busy stops a second exchange while one is running.
 */
using CyveTix.Models;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Windows.Input;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;
using CyveTix.Repositories.Interfaces;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.Views.WelcomeFlow;
using Xamarin.Forms;
using RandomNumberGenerator = CyveTix.Synergy.Helpers.RandomNumberGenerator;

namespace CyveTix.Synergy.ViewModels.WelcomeFlow
{
    /// <summary>
    /// What the sign-in page needs: the Synergy address, the identity provider (Auth0 or WAAD) and
    /// the address the provider sends the authorization code back to.
    /// </summary>
    public class OAuthLoginParameter
    {
        /// <summary>
        /// The server address handed to the connection; what gets saved afterwards is the
        /// connection's resulting Url.
        /// </summary>
        public string SynergyUrl { get; set; }

        public string ClientId { get; set; }

        /// <summary>
        /// Provider base address. A trailing '/' is trimmed before paths are added, and the value
        /// is saved to settings after a successful sign-in.
        /// </summary>
        public string Authority { get; set; }

        /// <summary>
        /// Used only when IsWAAD is set: it is sent as the resource on the authorize request and
        /// passed to the connection.
        /// </summary>
        public string WAADResource { get; set; }

        /// <summary>
        /// Navigations whose URL starts with this address, ignoring case and a trailing '/', are
        /// checked for a code.
        /// </summary>
        public string RedirectUri { get; set; }

        /// <summary>
        /// Only IsWAAD is read here; a parameter with IsWAAD false takes the Auth0 path whatever
        /// IsAuth0 holds.
        /// </summary>
        public bool IsAuth0 { get; set; }

        public bool IsWAAD { get; set; }
    }

    /// <summary>
    /// Shows the identity provider's sign-in page in the view's WebView (authorization code with
    /// PKCE). When the provider redirects to the redirect address with a code, the code is
    /// exchanged through the Synergy connection, the server is checked like a password login, and
    /// the app restarts on the startup page.
    /// </summary>
    public class OAuthLoginViewModel : BaseViewModel, IOAuthLoginViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly ISettingsDataSource _settingsDataSource;
        private readonly ISynergyConnection _synergyConnection;
        private readonly ISystemInfoRepository _systemInfoRepository;
        private readonly IApplicationInfo _applicationInfo;
        private readonly IConnection _connection;
        /// <summary>
        /// Created in OnInitialized; its challenge goes into the authorize URL, and the verifier
        /// itself is sent with the code in ConnectAsync, so both must come from the same value.
        /// </summary>
        private string _codeVerifier;
        /// <summary>
        /// True while an exchange runs; further redirects with a code are still cancelled but
        /// otherwise ignored.
        /// </summary>
        private bool _busy;

        public OAuthLoginViewModel(
            INavigationService navigationService,
            ISettingsDataSource settingsDataSource,
            ISynergyConnection synergyConnection,
            ISystemInfoRepository systemInfoRepository,
            IApplicationInfo applicationInfo,
            IConnection connection)
        {
            _navigationService = navigationService;
            _settingsDataSource = settingsDataSource;
            _synergyConnection = synergyConnection;
            _systemInfoRepository = systemInfoRepository;
            _applicationInfo = applicationInfo;
            _connection = connection;

            Titlebar = new TitlebarViewModel(Translator.Translate("290", defaultValue: "Login"));
            LogOutCommand = new Command(async () => await _connection.ForceLogout());
        }

        public TitlebarViewModel Titlebar { get; }

        /// <summary>
        /// A signed-in user who is sent here to authenticate again may log off instead.
        /// </summary>
        public bool IsLogoutButtonVisible => _settingsDataSource.FirstRunShown && !string.IsNullOrWhiteSpace(_settingsDataSource.SynergyAddress);

        public string LogOutLabel => Translator.Translate("6167", defaultValue: "Log off");

        public ICommand LogOutCommand { get; }

        private WebViewSource _source;

        public WebViewSource Source
        {
            get => _source;
            set
            {
                if (Equals(_source, value))
                {
                    return;
                }

                _source = value;
                OnPropertyChanged();
            }
        }

        public OAuthLoginParameter Parameter { get; set; }

        private OAuthLoginParameter LoginParameter => Parameter;

        protected override void OnInitialized()
        {
            base.OnInitialized();
            IsLoading = false;

            // Without a parameter, no page loads and navigations are not watched.
            if (LoginParameter == null)
            {
                return;
            }

            // Redirects are caught only when the current view is an OAuthLoginView; otherwise the
            // page still loads, but its redirect is never intercepted.
            if (_page?.CurrentView is OAuthLoginView view)
            {
                view.GetWebView().Navigating += OnNavigating;
            }

            // RandomNumberGenerator is the app's helper, through the alias in the usings, not the
            // framework type.
            _codeVerifier = RandomNumberGenerator.CreateUniqueId();
            Source = new UrlWebViewSource { Url = BuildAuthorizeUrl(LoginParameter, CodeChallenge(_codeVerifier)) };
        }

        /// <summary>
        /// Auth0 serves /authorize on its own host; a WAAD authority serves /oauth2/authorize and
        /// needs the resource the token is for.
        /// </summary>
        public static string BuildAuthorizeUrl(OAuthLoginParameter parameter, string codeChallenge)
        {
            // The challenge is already base64url and needs no escaping; the client id and redirect
            // URI are escaped.
            var query = "response_type=code"
                        + "&client_id=" + Uri.EscapeDataString(parameter.ClientId)
                        + "&redirect_uri=" + Uri.EscapeDataString(parameter.RedirectUri)
                        + "&code_challenge=" + codeChallenge
                        + "&code_challenge_method=S256";

            // Trimming makes an authority that ends in '/' produce the same URL as one without it.
            var authority = parameter.Authority.TrimEnd('/');
            if (parameter.IsWAAD)
            {
                return authority + "/oauth2/authorize?" + query + "&resource=" + Uri.EscapeDataString(parameter.WAADResource);
            }

            // The non-WAAD path asks for the openid and offline_access scopes, the latter
            // requesting a refresh token; the WAAD path sends a resource and no scope.
            return authority + "/authorize?" + query + "&scope=" + Uri.EscapeDataString("openid offline_access");
        }

        /// <summary>
        /// PKCE S256: the base64url-encoded SHA-256 of the verifier.
        /// </summary>
        public static string CodeChallenge(string codeVerifier)
        {
            using (var sha = SHA256.Create())
            {
                // Converts standard base64 to base64url. A 32-byte hash encodes to 44 characters
                // ending in one '='; dropping it leaves a 43-character challenge, with '+' and '/'
                // replaced by '-' and '_'.
                return Convert.ToBase64String(sha.ComputeHash(Encoding.ASCII.GetBytes(codeVerifier)))
                    .TrimEnd('=').Replace('+', '-').Replace('/', '_');
            }
        }

        private async void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            var parameter = LoginParameter;
            // Every navigation that is not to the redirect address continues unchanged.
            if (parameter == null || !e.Url.StartsWith(parameter.RedirectUri.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            var query = HttpUtility.ParseQueryString(new Uri(e.Url).Query);
            var code = query["code"];
            // A redirect without a code is not cancelled and loads in the WebView as usual.
            if (string.IsNullOrEmpty(code))
            {
                return;
            }

            // Cancelled before the busy check, so even a duplicate redirect with a code never
            // loads the redirect address.
            e.Cancel = true;
            if (_busy)
            {
                return;
            }

            _busy = true;
            IsLoading = true;
            try
            {
                await ConnectAsync(parameter, code);
            }
            catch (Exception ex)
            {
                // Failures in the exchange or the server calls are shown here, so the code below
                // always resets the flags.
                await Utilities.HandleException(ex);
            }

            // Also reached after a successful sign-in, by which point the startup page has already
            // replaced this one.
            IsLoading = false;
            _busy = false;
        }

        private async System.Threading.Tasks.Task ConnectAsync(OAuthLoginParameter parameter, string code)
        {
            var userAgent = new UserAgentBuilder(_applicationInfo.AppDisplayName, _applicationInfo.Version);
            if (parameter.IsWAAD)
            {
                // The grant type is "authorization_code". The verifier sent here must hash to the
                // challenge in the authorize URL.
                await _synergyConnection.CreateWAADConnection(parameter.SynergyUrl, parameter.Authority, code, _codeVerifier, "authorization_code",
                    parameter.ClientId, parameter.WAADResource, _settingsDataSource.AllowSelfSignedCertificates, userAgent);
            }
            else
            {
                await _synergyConnection.CreateAuth0Connection(parameter.SynergyUrl, parameter.Authority, code, _codeVerifier, "authorization_code",
                    parameter.ClientId, _settingsDataSource.AllowSelfSignedCertificates, userAgent);
            }

            // Server info comes through the connection just created. When it is null, a message is
            // shown and nothing is saved.
            var serverInfo = await _systemInfoRepository.GetServerInfo();
            if (serverInfo == null)
            {
                await Utilities.ShowMessage(Translator.NonTranslate("Error"), Translator.NonTranslate("Sorry, we have trouble contacting the server!"));
                return;
            }

            // A server version below the app's minimum also stops before any setting is written.
            if (serverInfo.ServerVersion < _applicationInfo.MinimumVersion)
            {
                await Utilities.ShowMessage(Translator.NonTranslate("Error"), Translator.NonTranslate("Sorry, you are not able to use this App on this Synergy version. " +
                    $"This App only works in combination with the latest version of Calvetro Synergy Enterprise Product Update {_applicationInfo.MinimumVersion} and above."));
                return;
            }

            // Settings change only once both checks pass. For a non-WAAD sign-in the WAAD resource
            // is cleared, and IsWaad and IsAuthZero are always set as opposites.
            _settingsDataSource.UseDemo = false;
            _settingsDataSource.SynergyAddress = _synergyConnection.Url;
            _settingsDataSource.Authority = parameter.Authority;
            _settingsDataSource.ClientId = parameter.ClientId;
            _settingsDataSource.WaadResource = parameter.IsWAAD ? parameter.WAADResource : string.Empty;
            _settingsDataSource.RedirectUri = parameter.RedirectUri;
            _settingsDataSource.IsWaad = parameter.IsWAAD;
            _settingsDataSource.IsAuthZero = !parameter.IsWAAD;
            // Together with the saved address, this makes the log-off button visible the next time
            // this page is shown.
            _settingsDataSource.FirstRunShown = true;

            // User info is requested for the server's version, then stored in both the settings
            // and the application info.
            var userInfo = await _systemInfoRepository.GetUserInfo(serverInfo.ServerVersion);
            _settingsDataSource.UserInfo = userInfo;
            _applicationInfo.UserInfo = userInfo;
            // The last startup date and the application's SynergySettings are reset to null
            // alongside the new user and server info.
            _settingsDataSource.LastStartupDate = null;
            _settingsDataSource.ServerInfo = serverInfo;
            _applicationInfo.ServerInfo = serverInfo;
            _applicationInfo.SynergySettings = null;

            // The startup page becomes the only page, so there is no back navigation to the
            // sign-in page.
            _navigationService.SetSinglePage<IStartupViewModel>();
        }
    }
}
