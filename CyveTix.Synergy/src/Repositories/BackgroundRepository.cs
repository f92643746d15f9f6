/*
 * Connects to a Synergy server using the stored settings, then reads the signed-in user's profile
 * through a data source built on that connection. The repository starts connecting in its
 * constructor and keeps the task. GetUserInfo awaits that task before its one query, so callers
 * never query an unconnected source. The three small classes beside it give fixed answers for the
 * translation, reachability and connection services the data source needs. Translations echo the
 * term id, the network reports NotReachable, ping failures map to ServerNotReached, and no proxy
 * is returned.
 */
using DryIoc;
using CyveTix.App;
using CyveTix.DataSources;
using CyveTix.DataSources.DataModels;
using CyveTix.DataSources.Interfaces;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Repositories;
using CyveTix.Synergy.DataModels;
using CyveTix.Models;
using CyveTix.Synergy.DataSources;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.Models;
using CyveTix.Synergy.ViewModels;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CyveTix.Synergy.Repositories
{
    /// <summary>
    /// Keeps no terms: clearing, adding and applying do nothing, GetAllTerms returns a new empty
    /// list, and GetTranslation hands back the id it was given.
    /// </summary>
    public class MockTranslationEngine: ITranslationEngine
    {
        public void ClearTerms()
        {
        }

        public void AddTerms(System.Collections.Generic.Dictionary<string, string> terms)
        {
            
        }

        public void ApplyTranslations(System.Collections.Generic.Dictionary<string, string> translations)
        {
            
        }

        public void ApplyTranslations(System.Collections.Generic.List<CyveTix.DataSources.DataModels.TranslationItem> translations)
        {
            
        }

        public System.Collections.Generic.List<string> GetAllTerms()
        {
            return new System.Collections.Generic.List<string>();
        }

        public string GetTranslation(string termId)
        {
            return termId;
        }
    }

    public class MockConnectionHelper : IConnectionHelper
    {
        /// <summary>
        /// Ignores the exception's type and content and always reports the server as not reached.
        /// </summary>
        public PingResult HandlePingException(Exception ex)
        {
            return new PingResult() { Status = PingStatus.ServerNotReached };
        }

        public void RemoveCookies()
        {
            
        }

        public WebProxy GetProxySettings()
        {
            return null;
        }
    }

    public class MockReachability : IReachability
    {
        public event EventHandler<NetworkStatus> ReachabilityChanged;
        /// <summary>
        /// Reports NotReachable on every call, whatever the device's real network state.
        /// </summary>
        public NetworkStatus GetNetworkStatus()
        {
            return NetworkStatus.NotReachable;
        }
    }
    public class BackgroundRepository
    {
        ISynergyDataSource _dataSource;
        ISettingsDataSource _settingsDataSource;
        ISynergyConnection _connection;
        IApplicationInfo _applicationInfo;
        /// <summary>
        /// Created once per instance and shared by every later GetUserInfo call; awaiting a
        /// finished task returns at once, so the connection is set up only once per repository.
        /// </summary>
        Task<ConnectionResult> _connectionTask;

        public BackgroundRepository()
        {
            _settingsDataSource = IoC.Container.Resolve<ISettingsDataSource>();
            _connection = IoC.Container.Resolve<ISynergyConnection>();
            _applicationInfo = IoC.Container.Resolve<IApplicationInfo>();

            // CreateConnection reads the settings synchronously up to its first await. As an async
            // method it does not throw here: the empty-credentials CalvetroAuthenticationException
            // is stored in the task and rethrown where GetUserInfo awaits it.
            _connectionTask = CreateConnection();

            // The data source gets the same _connection instance that CreateConnection sets up, so
            // its queries go over whichever connection type was chosen.
            _dataSource = new SynergyDataSource(_connection, new MockTranslationEngine(), new MockReachability(), new MockConnectionHelper());
        }

        /// <summary>
        /// Chooses one branch in order. UseDemo wins first. Otherwise a non-blank Authority and
        /// ClientId select token sign-in. Anything else falls to user name and password. For
        /// example, UseDemo false, Authority set and ClientId blank takes the user name and
        /// password branch.
        /// </summary>
        async Task<ConnectionResult> CreateConnection()
        {
            var success = false;
            var message = string.Empty;

            if (_settingsDataSource.UseDemo)
            {
                await _connection.CreateDemoConnection(new UserAgentBuilder(_applicationInfo.AppDisplayName, _applicationInfo.Version), _applicationInfo.DemoCredentials);

                try
                {
                    success = true;
                }
                catch (Exception ex)
                {
                    message = ex.Message;
                    success = false;
                }
            }

            else if (!string.IsNullOrWhiteSpace(_settingsDataSource.Authority) && !string.IsNullOrWhiteSpace(_settingsDataSource.ClientId))
            {
                // Both token branches use the stored refresh token, so it is fetched once before
                // choosing between them.
                string refreshToken = await _settingsDataSource.GetRefreshToken();

                // A blank or whitespace WaadResource selects Auth0; any other value selects WAAD
                // with the same address, authority, token and client id.
                if (string.IsNullOrWhiteSpace(_settingsDataSource.WaadResource))
                {
                    await _connection.CreateAuth0Connection(_settingsDataSource.SynergyAddress, _settingsDataSource.Authority, refreshToken, _settingsDataSource.ClientId, _settingsDataSource.AllowSelfSignedCertificates, new UserAgentBuilder(_applicationInfo.AppDisplayName, _applicationInfo.Version));
                }

                else
                {
                    await _connection.CreateWAADConnection(_settingsDataSource.SynergyAddress, _settingsDataSource.Authority, refreshToken, _settingsDataSource.ClientId, _settingsDataSource.AllowSelfSignedCertificates, new UserAgentBuilder(_applicationInfo.AppDisplayName, _applicationInfo.Version));
                }
            }

            else
            {
                // A null credentials object, or a blank user name or password, throws
                // CalvetroAuthenticationException before any connection is made.
                if (_settingsDataSource.Credentials == null || string.IsNullOrWhiteSpace(_settingsDataSource.Credentials.UserName) || string.IsNullOrWhiteSpace(_settingsDataSource.Credentials.Password))
                {
                    throw new Exceptions.CalvetroAuthenticationException("Username or password may not be empty.");
                }
                _connection.CreateConnection(_settingsDataSource.SynergyAddress, _settingsDataSource.Credentials.UserName, _settingsDataSource.Credentials.Password, _settingsDataSource.AllowSelfSignedCertificates, new UserAgentBuilder(_applicationInfo.AppDisplayName, _applicationInfo.Version), _settingsDataSource.AuthenticationScheme);
            }

            return new ConnectionResult(success, message);
        }

        public async Task<UserInfo> GetUserInfo()
        {
            UserInfo user = null;

            // Rethrows any exception stored in the connection task, such as a missing-credentials
            // error, before the data source is touched.
            await _connectionTask;

            // Requests the "UserInfo" entity with no cancellation, so the call runs until the data
            // source returns or throws.
            UserInfoData data = await _dataSource.GetEntityAsync<UserInfoData>("UserInfo", CancellationToken.None);

            // If the data source returns null, no UserInfo is built and the method returns null.
            if (data != null)
            {
                user = new UserInfo
                {
                    UserName = data.UserName,
                    FullName = data.FullName,
                    JobDescription = data.JobDescription,
                    Language = String.IsNullOrWhiteSpace(data.Language) ? "EN" : data.Language,
                    ResourceId = data.ResID,
                    Timezone = data.Timezone,
                };
                user.HasTriedRetrievingSocialId = false;
            }

            return user;
        }

    }
}
