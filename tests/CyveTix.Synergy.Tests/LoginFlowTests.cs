/*
 * Drives the login screens through their commands and checks where navigation goes and what
 * reaches the settings. All fakes are fields, so each test gets fresh ones. The constructor makes
 * navigation complete _navigated with its arguments, the network report Wifi, the minimum version
 * 252.0, and every ping succeed with NTLM. Each test fires a command, awaits _navigated or
 * Host.Alerted through Within, then inspects the recorded calls and the properties the fakes kept.
 */
using System.Linq;
using System.Net;
using CyveTix.App.Controls;
using System.Threading.Tasks;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels;
using CyveTix.App.Views;
using CyveTix.DataSources;
using CyveTix.DataSources.DataModels;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Models;
using CyveTix.Repositories.Interfaces;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.ViewModels.WelcomeFlow;
using Xunit;

namespace CyveTix.Synergy.Tests
{
    public class LoginFlowTests
    {
        private readonly Host _host = Host.Start();
        private readonly Fake<INavigationService> _navigation = Fake<INavigationService>.Create();
        private readonly Fake<ISystemInfoRepository> _repository = Fake<ISystemInfoRepository>.Create();
        private readonly Fake<ISettingsDataSource> _settings = Fake<ISettingsDataSource>.Create();
        private readonly Fake<IApplicationInfo> _applicationInfo = Fake<IApplicationInfo>.Create();
        private readonly Fake<ISynergyConnection> _connection = Fake<ISynergyConnection>.Create();
        private readonly Fake<IReachability> _reachability = Fake<IReachability>.Create();
        /// <summary>
        /// Completes with the arguments of the first NavigateTo or SetSinglePage; element 0 is the
        /// parameter handed to the next screen.
        /// </summary>
        private readonly TaskCompletionSource<object[]> _navigated = new TaskCompletionSource<object[]>();
        /// <summary>
        /// The address handed to PingAsync; it stays null when no ping is made.
        /// </summary>
        private string _pinged;

        public LoginFlowTests()
        {
            // Returning a completed task lets awaited navigation finish at once.
            _navigation.Answers["NavigateTo"] = args => { _navigated.TrySetResult(args); return Task.CompletedTask; };
            _navigation.Answers["SetSinglePage"] = args => { _navigated.TrySetResult(args); return null; };
            _reachability.Answers["GetNetworkStatus"] = _ => NetworkStatus.Wifi;
            // 252.0 is the boundary the refused-server cases use: 251.9 falls below it and 252 is
            // exactly at it.
            _applicationInfo.Answers["get_MinimumVersion"] = _ => 252.0;
            _repository.Answers["PingAsync"] = args =>
            {
                _pinged = (string)args[0];
                return Task.FromResult(new PingResult { Status = PingStatus.Success, AuthenticationScheme = "NTLM" });
            };
        }

        // Agreeing on the Synergy welcome screen leaves demo mode and opens the login selection.
        [Fact]
        public async Task WelcomeButtonOpensTheLoginSelection()
        {
            // Written through the fake's setter, so the later read shows the value the welcome
            // command stored.
            _settings.Object.UseDemo = true;
            var welcome = new WelcomeViewModel(_navigation.Object, _settings.Object, _connection.Object, _applicationInfo.Object, _reachability.Object);
            var view = new CyveTix.Synergy.Views.WelcomeFlow.WelcomeView { BindingContext = welcome };
            // Finding the button by AutomationId and running its bound command also exercises the
            // view's binding; Single throws if the button is missing or duplicated.
            var button = view.Descendants().OfType<CalvetroButton>().Single(b => b.AutomationId == "WelcomeView_btnLogin");

            button.Command.Execute(null);
            await _navigated.Task.Within();

            Assert.True(_navigation.Called("NavigateTo", typeof(ILoginSelectionViewModel)));
            Assert.False(_settings.Object.UseDemo);
        }

        /// <summary>
        /// Each call builds a new screen over the same fakes.
        /// </summary>
        private LoginAddressViewModel AddressScreen() =>
            new LoginAddressViewModel(_navigation.Object, _repository.Object, _settings.Object, _applicationInfo.Object, _reachability.Object);

        // The address, typed or read from a configuration file without an identity provider, is
        // trimmed, lower-cased, cut before /docs and given https; the scheme that the server's
        // ping answer names goes on to the credentials screen with the file's user name.
        [Theory]
        [InlineData(null, null)]
        [InlineData("{\"su\":\"Synergy.Example.com/docs/portal.aspx\",\"un\":\"jan\"}", "jan")]
        public async Task AddressIsNormalisedPingedAndItsSchemeHandedToTheCredentialsScreen(string configuration, string username)
        {
            var screen = AddressScreen();
            if (configuration == null)
            {
                screen.SynergyAddress = "  Synergy.Example.com/docs/portal.aspx ";
                screen.SaveCommand.Execute(null);
            }
            else
            {
                // DropCommand takes the configuration as JSON text; without identity-provider keys
                // it follows the same ping path as a typed address.
                screen.DropCommand.Execute(configuration);
            }

            var parameter = Assert.IsType<LoginCredentialParameter>((await _navigated.Task.Within())[0]);

            Assert.Equal("https://synergy.example.com/", _pinged);
            Assert.True(_navigation.Called("NavigateTo", typeof(ILoginCredentialViewModel)));
            Assert.Equal("https://synergy.example.com/", parameter.SynergyUrl);
            Assert.Equal("NTLM", parameter.AuthenticationScheme);
            Assert.Equal(username, parameter.Username);
        }

        // A QR code or configuration file with client, authority and resource signs in with WAAD,
        // with client and authority only with Auth0; the page returns to the Synergy address.
        [Theory]
        [InlineData("{\"su\":\"https://synergy.example.com\",\"id\":\"app\",\"ay\":\"https://login.example/tenant/\",\"wr\":\"https://resource.example/\"}", true)]
        [InlineData("{\"su\":\"https://synergy.example.com\",\"id\":\"app\",\"ay\":\"https://tenant.auth.example\"}", false)]
        public async Task QrCodeWithAnIdentityProviderOpensTheSignInPage(string payload, bool waad)
        {
            AddressScreen().DropCommand.Execute(payload);
            var parameter = Assert.IsType<OAuthLoginParameter>((await _navigated.Task.Within())[0]);

            Assert.True(_navigation.Called("NavigateTo", typeof(IOAuthLoginViewModel)));
            Assert.Equal(waad, parameter.IsWAAD);
            Assert.Equal(!waad, parameter.IsAuth0);
            Assert.Equal("app", parameter.ClientId);
            Assert.Equal("https://synergy.example.com", parameter.RedirectUri);
            Assert.Null(_pinged);
        }

        /// <summary>
        /// Sets the repository and connection answers for the login checks, replacing any from
        /// earlier calls. It then attaches a page and types the password. A null serverInfo makes
        /// GetServerInfo complete with null.
        /// </summary>
        private LoginCredentialViewModel CredentialsScreen(ServerInfo serverInfo, bool handlerInstalled = true)
        {
            _repository.Answers["CheckSvcHandler"] = _ => Task.FromResult(handlerInstalled);
            _repository.Answers["GetServerInfo"] = _ => Task.FromResult(serverInfo);
            _repository.Answers["GetUserInfo"] = _ => Task.FromResult(new UserInfo { UserName = "jan" });
            _connection.Answers["get_Url"] = _ => "https://synergy.example.com";
            _connection.Answers["get_Credentials"] = _ => new NetworkCredential("jan", "secret");

            var screen = new LoginCredentialViewModel(_navigation.Object, _settings.Object, _repository.Object, _connection.Object, _applicationInfo.Object)
            {
                Parameter = new LoginCredentialParameter { SynergyUrl = "https://synergy.example.com/", Username = "jan", AuthenticationScheme = "Basic" }
            };
            screen.Attach(new PageView());
            screen.Password = "secret";
            return screen;
        }

        [Fact]
        public async Task ServerAtTheMinimumVersionIsSignedInAndTheLoginStored()
        {
            // Version 252 equals the minimum of 252.0, so it counts as supported.
            var screen = CredentialsScreen(new ServerInfo { ServerVersion = 252 });

            screen.LoginCommand.Execute(null);
            await _navigated.Task.Within();

            // SetSinglePage with IStartupViewModel is the successful end of the login.
            Assert.True(_navigation.Called("SetSinglePage", typeof(IStartupViewModel)));
            Assert.True(_connection.Called("CreateConnection"));
            // The stored address has no trailing slash: it matches the connection's Url answer,
            // not the parameter's SynergyUrl.
            Assert.Equal("https://synergy.example.com", _settings.Object.SynergyAddress);
            Assert.Equal("Basic", _settings.Object.AuthenticationScheme);
            // The user name comes from the GetUserInfo answer.
            Assert.Equal("jan", _settings.Object.UserInfo.UserName);
            Assert.Empty(_host.Alerts);
        }

        // An older server, a server without the service handlers and one that gives no server
        // information each stop the login with their own message and store nothing.
        [Theory]
        [InlineData(251.9, true, true, "Product Update 252 and above")]
        [InlineData(262.0, false, true, "SVC handlers are configured")]
        [InlineData(262.0, true, false, "WCF Data Services 5.0")]
        public async Task RefusedServersStopTheLoginWithTheirReason(double version, bool handlerInstalled, bool answersServerInfo, string reason)
        {
            // answersServerInfo false hands the screen a null ServerInfo.
            var screen = CredentialsScreen(answersServerInfo ? new ServerInfo { ServerVersion = version } : null, handlerInstalled);

            screen.LoginCommand.Execute(null);
            // A refused login never navigates, so the test waits for the alert instead.
            var message = await _host.Alerted.Task.Within();

            Assert.Contains(reason, message);
            Assert.False(_navigation.Called("SetSinglePage"));
            // The fake was never given an address, so null shows nothing was stored.
            Assert.Null(_settings.Object.SynergyAddress);
        }
    }
}
