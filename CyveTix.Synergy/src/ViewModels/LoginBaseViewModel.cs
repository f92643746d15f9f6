/*
 * Provides the shared connect-and-store flow for login screens. ConnectToSynergy creates the
 * connection, checks the server's handler, then fetches and version-checks the server info. Only
 * after all checks pass does it persist the address, credentials, user and server info and switch
 * to the startup page as the single page. Each failed check shows an error message and writes no
 * settings. ConnectionResult is a plain holder pairing a success flag with an error message.
 */
using CyveTix.Repositories.Interfaces;
using System;
using System.Threading.Tasks;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;
using CyveTix.Models;
using CyveTix.Synergy.DataSources;
using CyveTix.Synergy.Helpers;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.Models;
using Xamarin.Forms;

namespace CyveTix.Synergy.ViewModels
{
    public class LoginBaseViewModel : BaseViewModel
    {
        // Current navigation service.
        readonly INavigationService _navigationService;

        // Current settings.
        readonly ISettingsDataSource _settingsDataSource;

        // System information repository.
        readonly ISystemInfoRepository _systemInfoRepository;

        // Used for testing the connection.
        readonly ISynergyConnection _synergyConnection;

        // The application info instance.
        readonly IApplicationInfo _applicationInfo;


        public LoginBaseViewModel(
            INavigationService navigationService,
            ISettingsDataSource settingsDataSource,
            ISystemInfoRepository systemInfoRepository,
            ISynergyConnection synergyConnection,
            IApplicationInfo applicationInfo)
        {
            _navigationService = navigationService;
            _settingsDataSource = settingsDataSource;
            _systemInfoRepository = systemInfoRepository;
            _synergyConnection = synergyConnection;
            _applicationInfo = applicationInfo;
        }

        /// <summary>
        /// Exceptions from the connection or repository calls are not caught here and reach the
        /// caller, and ChangePasswordViewModel's save handler catches them.
        /// </summary>
        protected async Task ConnectToSynergy(string url, string username, string password, string authenticationScheme)
        {
            // Created before any server check, using the stored self-signed-certificate flag and a
            // user agent built from the app's display name and version.
            _synergyConnection.CreateConnection(url, username, password, _settingsDataSource.AllowSelfSignedCertificates,
                new UserAgentBuilder(_applicationInfo.AppDisplayName, _applicationInfo.Version), authenticationScheme);

            var handlerInstalled = await _systemInfoRepository.CheckSvcHandler();
            if (handlerInstalled)
            {
                var serverInfo = await _systemInfoRepository.GetServerInfo();

                if (serverInfo != null)
                {
                    // The check is inclusive. With a minimum of 2.5, a server reporting 2.5 passes
                    // and 2.49 fails.
                    if (IsServerValid(serverInfo, _applicationInfo.MinimumVersion))
                    {
                        // Address and credentials are read back from the connection object, not
                        // from the arguments. Every setting is written before navigation is
                        // requested.
                        _settingsDataSource.SynergyAddress = _synergyConnection.Url;
                        _settingsDataSource.Credentials = _synergyConnection.Credentials;
                        _settingsDataSource.FirstRunShown = true;
                        // User info is requested with the server's version, so it can only be
                        // fetched once serverInfo is known.
                        var userInfo = await _systemInfoRepository.GetUserInfo(serverInfo.ServerVersion);
                        _settingsDataSource.UserInfo = userInfo;
                        _applicationInfo.UserInfo = userInfo;
                        // Each successful connect resets LastStartupDate to null, and
                        // SynergySettings is cleared below.
                        _settingsDataSource.LastStartupDate = null;
                        _settingsDataSource.ServerInfo = serverInfo;
                        _settingsDataSource.AuthenticationScheme = authenticationScheme;
                        _applicationInfo.ServerInfo = serverInfo;
                        _applicationInfo.SynergySettings = null;

                        // Switches to the startup view model as the single page, only after every
                        // check above has passed.
                        _navigationService.SetSinglePage<IStartupViewModel>();
                    }
                    else
                    {
                        var message = Translator.NonTranslate("Sorry, you are not able to use this App on this Synergy version. " +
                                                              $"This App only works in combination with the latest version of Calvetro Synergy Enterprise Product Update {_applicationInfo.MinimumVersion} and above.");
                        await Utilities.ShowMessage(Translator.NonTranslate("Error"), message);
                    }
                }
                else //Server info is null because svc handler is not started so we cant get the server info
                {
                    await Utilities.ShowMessage(Translator.NonTranslate("Error"),
                        Translator.NonTranslate("We are unable to connect to the web services of Synergy Enterprise. " +
                        "Please ask your administrator to check if the WCF Data Services 5.0 are installed correctly.")); 
                }
            }
            else
            {
                await Utilities.ShowMessage(Translator.NonTranslate("Error"), 
                    Translator.NonTranslate("We are unable to connect to the web services of Synergy Enterprise. " +
                    "Please ask your administrator to check if the SVC handlers are configured correctly."));
            }
        }

        bool IsServerValid(ServerInfo serverInfo, double minimumVersion)
        {
            // Equivalent to returning serverInfo.ServerVersion >= minimumVersion; serverInfo must
            // be non-null, which the caller checks.
            if (serverInfo.ServerVersion >= minimumVersion)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Both properties stay settable after construction, so the flag and message can be changed
    /// later.
    /// </summary>
    public class ConnectionResult
    {
        public ConnectionResult(bool result, string errorMessage)
        {
            ErrorMessage = errorMessage;
            Result = result;
        }
        public string ErrorMessage { get; set; }
        public bool Result { get; set; }
    }
}
