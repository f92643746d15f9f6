using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CyveTix.App;
using CyveTix.App.Models;
using CyveTix.App.ViewModels;
using CyveTix.App.ViewModels.Pin;
using CyveTix.App.ViewModels.UserSettings;
using CyveTix.App.Views;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.ViewModels.WelcomeFlow;
using DryIoc;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Login.Tests
{
    /// <summary>Starts the server stand-in once, on a free loopback port.</summary>
    public sealed class ServerFixture : IDisposable
    {
        private readonly Microsoft.AspNetCore.Builder.WebApplication _server = Server.Program.Start(new[] { "--urls", "http://127.0.0.1:0" });

        public string Url => _server.Urls.First();

        public void Dispose() => _server.StopAsync().Wait();
    }

    [CollectionDefinition("Phone")]
    public class PhoneCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// Logging in as a new user would, on each app whose Android head compiles: welcome, login
    /// selection, the server's address, the credentials, then the startup that loads server and
    /// user info, settings, translations and the menu, and the shell.
    /// </summary>
    [Collection("Phone")]
    public class LoginTests
    {
        private readonly ServerFixture _server;

        public LoginTests(ServerFixture server)
        {
            _server = server;
        }

        private Phone ToCredentials(string head, string url)
        {
            var phone = Phone.Start(Type.GetType(head, true));
            phone.WaitFor<IWelcomeViewModel>();
            phone.Tap("Agree & Continue");
            phone.WaitFor<ILoginSelectionViewModel>();
            phone.Tap("Login");
            phone.WaitFor<ILoginAddressViewModel>();
            phone.Type(url);
            phone.Tap("Continue");
            return phone;
        }

        private Phone LogIn(string head)
        {
            var phone = ToCredentials(head, _server.Url);
            phone.WaitFor<ILoginCredentialViewModel>();
            phone.Type("jdevries", "harbour1");
            phone.Tap("Login");
            phone.WaitFor(typeof(ShellView));
            return phone;
        }

        [Theory]
        [InlineData("Calvetro.Expenses.Droid.MainActivity, Calvetro.Expenses.Droid")]
        [InlineData("Calvetro.SelfService.Droid.MainActivity, Calvetro.SelfService.Droid")]
        public void TheAppLogsInAndShowsItsMenuWithItsFirstItemOpen(string head)
        {
            var phone = LogIn(head);
            try
            {
                var info = IoC.Container.Resolve<IApplicationInfo>();
                var first = info.Menu.OfType<NavigationMenuItem>().First();
                phone.WaitFor(first.ViewModelType);

                Assert.Equal("Jan de Vries", info.UserInfo.FullName);
                Assert.True(info.ServerInfo.ServerVersion >= info.MinimumVersion);
                Assert.NotNull(info.SynergySettings);
                Assert.Empty(phone.Alerts);
            }
            finally
            {
                phone.Stop();
            }
        }

        [Fact]
        public void AWrongPasswordShowsTheErrorAndStaysOnTheCredentials()
        {
            var phone = ToCredentials("Calvetro.Expenses.Droid.MainActivity, Calvetro.Expenses.Droid", _server.Url);
            try
            {
                phone.WaitFor<ILoginCredentialViewModel>();
                phone.Type("jdevries", "harbour2");
                phone.Tap("Login");

                Assert.Contains("check your username and password", phone.WaitForAlert());
                phone.WaitFor<ILoginCredentialViewModel>();
            }
            finally
            {
                phone.Stop();
            }
        }

        [Fact]
        public void AnAddressWhereNothingAnswersShowsTheConnectionError()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var closed = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var phone = ToCredentials("Calvetro.Expenses.Droid.MainActivity, Calvetro.Expenses.Droid", closed);
            try
            {
                Assert.Contains("could not be reached", phone.WaitForAlert());
                phone.WaitFor<ILoginAddressViewModel>();
            }
            finally
            {
                phone.Stop();
            }
        }

        /// <summary>
        /// The app keeps the time it went to sleep; a resume more than two minutes later asks for
        /// the PIN, a quicker one does not.
        /// </summary>
        [Fact]
        public void WithAPinSetASleepOfMoreThanTwoMinutesAsksForIt()
        {
            var phone = LogIn("Calvetro.Expenses.Droid.MainActivity, Calvetro.Expenses.Droid");
            try
            {
                phone.WaitFor(IoC.Container.Resolve<IApplicationInfo>().Menu.OfType<NavigationMenuItem>().First().ViewModelType);
                Phone.OnMain(() =>
                {
                    ((MenuViewModel)((FlyoutPage)Forms.CurrentApplication.MainPage).Flyout.BindingContext).SettingsCommand.Execute(null);
                    return 0;
                });
                phone.WaitFor<ISettingsViewModel>();
                phone.Tap("Lock app");
                phone.WaitFor<ISecuritySettingsViewModel>();
                phone.Tap("Protect with PIN");
                phone.WaitFor<IInputPinViewModel>();
                foreach (var digit in "12341234")
                {
                    phone.Tap(digit.ToString());
                    Phone.Settle();
                }
                Assert.Equal("1234", IoC.Container.Resolve<CyveTix.DataSources.Interfaces.ICoreSettings>().GetPINCode().Result);
                phone.CloseDrawer();

                phone.Sleep();
                phone.Wake();
                Phone.Settle();
                Assert.Null(phone.Find<IUnlockPinViewModel>());

                phone.Sleep();
                var suspended = typeof(CalvetroApplication).GetField("_suspendTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                Phone.OnMain(() =>
                {
                    suspended.SetValue(Forms.CurrentApplication, DateTime.Now.AddMinutes(-3));
                    return 0;
                });
                phone.Wake();
                phone.WaitFor<IUnlockPinViewModel>();
            }
            finally
            {
                phone.Stop();
            }
        }
    }
}
