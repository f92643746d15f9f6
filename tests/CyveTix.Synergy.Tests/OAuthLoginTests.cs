/*
 * Follows an authorization-code sign-in from start to finish. Attaching the view model to a page
 * holding OAuthLoginView builds the authorize URL. A navigating event to the redirect address
 * carries the code. The view model cancels that navigation and passes the code and verifier to
 * CreateWAADConnection. Signing in ends in SetSinglePage, which completes signedIn, after which
 * the stored settings are checked.
 */
using System.Threading.Tasks;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels;
using CyveTix.App.Views;
using CyveTix.DataSources.Interfaces;
using CyveTix.Models;
using CyveTix.Repositories.Interfaces;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.ViewModels.WelcomeFlow;
using CyveTix.Synergy.Views.WelcomeFlow;
using Xamarin.Forms;
using Xunit;

namespace CyveTix.Synergy.Tests
{
    public class OAuthLoginTests
    {
        // The sign-in page asks the WAAD authority for a code with a PKCE challenge; the code that
        // comes back on the redirect address is exchanged with the matching verifier, and the
        // login is stored like a password login.
        [Fact]
        public async Task CodeOnTheRedirectIsExchangedAndTheLoginStored()
        {
            // The host is not kept; the call is made only for its static Forms setup and alert
            // handling.
            Host.Start();
            var navigation = Fake<INavigationService>.Create();
            var settings = Fake<ISettingsDataSource>.Create();
            var repository = Fake<ISystemInfoRepository>.Create();
            var connection = Fake<ISynergyConnection>.Create();
            var applicationInfo = Fake<IApplicationInfo>.Create();
            var signedIn = new TaskCompletionSource<object[]>();
            navigation.Answers["SetSinglePage"] = args => { signedIn.TrySetResult(args); return null; };
            repository.Answers["GetServerInfo"] = _ => Task.FromResult(new ServerInfo { ServerVersion = 262 });
            repository.Answers["GetUserInfo"] = _ => Task.FromResult(new UserInfo { UserName = "jan" });
            connection.Answers["get_Url"] = _ => "https://synergy.example.com";
            object[] exchange = null;
            // The arguments follow the code overload's order: 2 is the code, 3 the verifier and 4
            // the grant type.
            connection.Answers["CreateWAADConnection"] = args => { exchange = args; return Task.CompletedTask; };

            var screen = new OAuthLoginViewModel(navigation.Object, settings.Object, connection.Object, repository.Object, applicationInfo.Object, Fake<IConnection>.Create().Object)
            {
                Parameter = new OAuthLoginParameter
                {
                    SynergyUrl = "https://synergy.example.com", ClientId = "app", Authority = "https://login.example/tenant/",
                    WAADResource = "https://resource.example/", RedirectUri = "https://synergy.example.com", IsWAAD = true
                }
            };
            var view = new OAuthLoginView();
            var page = new PageView { CurrentView = view };
            // Attaching sets Source to the authorize address, which is read on the next line.
            screen.Attach(page);

            var authorize = ((UrlWebViewSource)screen.Source).Url;
            Assert.StartsWith("https://login.example/tenant/oauth2/authorize?response_type=code&client_id=app&redirect_uri=https%3A%2F%2Fsynergy.example.com", authorize);
            Assert.Contains("&resource=https%3A%2F%2Fresource.example%2F", authorize);

            var redirect = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, "https://synergy.example.com/?code=abc123&session_state=x");
            // The event is raised on the view's own web view, as a real redirect would raise it.
            view.GetWebView().SendNavigating(redirect);
            await signedIn.Task.Within();

            // Cancel true means the web view does not go on to load the redirect address.
            Assert.True(redirect.Cancel);
            Assert.Equal("abc123", exchange[2]);
            // The challenge is computed from the verifier actually passed to the exchange, and the
            // trailing "&" makes the match cover the whole value, so both halves of the pair
            // belong together.
            Assert.Contains("code_challenge=" + OAuthLoginViewModel.CodeChallenge((string)exchange[3]) + "&", authorize);
            Assert.Equal("authorization_code", exchange[4]);
            Assert.True(navigation.Called("SetSinglePage", typeof(IStartupViewModel)));
            Assert.True(settings.Object.IsWaad);
            Assert.Equal("app", settings.Object.ClientId);
            Assert.Equal("https://synergy.example.com", settings.Object.SynergyAddress);
        }
    }
}
