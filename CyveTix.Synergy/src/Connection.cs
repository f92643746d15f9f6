/*
 * Ends sessions and reacts to authentication failures. Logout asks the user to confirm, then runs
 * ForceLogout, which removes push registration, the local database, cached images, stored
 * settings, in-memory credentials and application state before making the welcome page the
 * navigation root. HandleAuthenticationException shows the error and then uses the stored settings
 * to send the user to an OAuth login page, either WAAD or Auth0, or to the change-password page.
 */
using CyveTix.Models;
using CyveTix.Repositories.Interfaces;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.DataSources.Interfaces;
using CyveTix.Exceptions;
using CyveTix.Synergy.DataSources;
using CyveTix.Synergy.Helpers;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.ViewModels;
using CyveTix.Synergy.ViewModels.WelcomeFlow;
using System;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;


namespace CyveTix.Synergy
{
    public class Connection : IConnection
    {
        private readonly INavigationService _navigationService;
        private readonly ISystemInfoRepository _repository;
        private readonly ISettingsDataSource _settings;
        private readonly ISynergyConnection _connection;
        private readonly IApplicationInfo _applicationInfo;
        private readonly ISecurityHandler _securityHandler;

        public Connection(INavigationService navigationService
            , ISystemInfoRepository repository, ISettingsDataSource settings
            , ISynergyConnection connection, IApplicationInfo applicationInfo
            , ISecurityHandler securityHandler)
        {
            _navigationService = navigationService;
            _repository = repository;
            _settings = settings;
            _connection = connection;
            _applicationInfo = applicationInfo;
            _securityHandler = securityHandler;
        }

        public async Task<bool> Logout()
        {
            var decision = await Utilities.ShowDialog(Translator.Translate("6167", "Log off"),
                                                Translator.Translate("43670", "Are you sure you want to log off?"),
                                                Translator.Translate("3949", "Continue"),
                                Translator.Translate("1021", "Cancel"));
            if (decision)
            {
                // ForceLogout contains no await and runs to completion synchronously, so logout
                // has finished before the decision is returned even though its task is not
                // awaited.
                ForceLogout();
            }

            return decision;
        }

        public Task ForceLogout()
        {
            if (Xamarin.Forms.Application.Current is App.CalvetroApplication app)
            {
                // Push unregistration runs before any server, settings or credential state below
                // is cleared.
                app.UnregisterPush();
            }

            _repository.ResetDatabase();
            ImageLoader.Clear();
            // clear all data in the application level (including the 'remember me' username)
            _settings.Clear();
            // clear the credentials in-memory as well
            _settings.Credentials = new NetworkCredential();
            _connection.ClearCredentials();
            _applicationInfo.ResetData();
            // From here on, members that dereference ServerInfo or UserInfo, such as
            // ChatPushHandler.IsPushEnabled, throw while these stay null.
            _applicationInfo.UserInfo = null;
            _applicationInfo.ServerInfo = null;
            _applicationInfo.SynergySettings = null;
            _applicationInfo.HomeViewModel = null;
            _applicationInfo.IsPinUnlocked = true;
            // Device security is turned off only when a handler exists and reports support; a null
            // handler is skipped.
            if (_securityHandler != null && _securityHandler.IsSupported)
            {
                _securityHandler.IsEnabled = false;
            }
            // Switching the navigation root to the welcome page is the last step, after all state
            // has been cleared.
            _navigationService.SetNavigationPage<App.ViewModels.IWelcomeViewModel>(null);
            return Task.CompletedTask;
        }

        public async Task HandleAuthenticationException(CalvetroAuthenticationException authEx)
        {
            // The message is awaited first, so navigation starts only after its task completes.
            await Utilities.ShowMessage(Translator.Translate("4467", "Error"), authEx.Message);
            // No navigation happens when the services are missing or the server address is blank.
            if (_navigationService != null && _settings != null && !string.IsNullOrWhiteSpace(_settings.SynergyAddress))
            {
                // OAuth is chosen only when both ClientId and Authority are set, and a
                // WaadResource then selects WAAD over Auth0. For example, with ClientId and
                // Authority set and an empty WaadResource, the parameter has IsAuth0 true and no
                // WAAD resource.
                if (!(string.IsNullOrWhiteSpace(_settings.ClientId) || string.IsNullOrEmpty(_settings.Authority)))
                {
                    if (!string.IsNullOrEmpty(_settings.WaadResource))
                    {
                        var param = new OAuthLoginParameter
                        {
                            SynergyUrl = _settings.SynergyAddress,
                            ClientId = _settings.ClientId,
                            Authority = _settings.Authority,
                            WAADResource = _settings.WaadResource,
                            RedirectUri = _settings.RedirectUri,
                            IsAuth0 = false,
                            IsWAAD = true
                        };
                        // The page change is posted to the main thread, so it runs on the UI
                        // thread whatever thread this method resumed on after the await.
                        Device.BeginInvokeOnMainThread(() => _navigationService.SetNavigationPage<IOAuthLoginViewModel>(param));
                    }
                    else
                    {
                        var param = new OAuthLoginParameter
                        {
                            SynergyUrl = _settings.SynergyAddress,
                            ClientId = _settings.ClientId,
                            Authority = _settings.Authority,
                            RedirectUri = _settings.RedirectUri,
                            IsAuth0 = true,
                            IsWAAD = false
                        };
                        Device.BeginInvokeOnMainThread(() => _navigationService.SetNavigationPage<IOAuthLoginViewModel>(param));
                    }
                }
                else if (_settings.Credentials != null)
                {
                    // Credential logins go to the change-password page; if Credentials is also
                    // null, the method ends after the message without navigating.
                    Device.BeginInvokeOnMainThread(() => _navigationService.SetSinglePage<IChangePasswordViewModel>(null));
                }
            }
        }
    }
}
