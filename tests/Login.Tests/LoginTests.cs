using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Android.App;
using CyveTix.App;
using CyveTix.App.Models;
using CyveTix.Synergy.Interfaces;
using Device;
using DryIoc;
using Xunit;

namespace Login.Tests
{
    /// <summary>The server stand-in, started once in the test process on a free loopback port.</summary>
    public sealed class ServerFixture : IDisposable
    {
        private readonly Microsoft.AspNetCore.Builder.WebApplication _server = Server.Program.Start(new[] { "--urls", "http://127.0.0.1:0" });

        public string Url => _server.Urls.First();

        public void Dispose() => _server.StopAsync().GetAwaiter().GetResult();
    }

    /// <summary>The apps run one at a time: each keeps its application and container in statics.</summary>
    [CollectionDefinition("Phone", DisableParallelization = true)]
    public class PhoneCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// Logging in on the device as a new user would: Welcome, the login choice, the server's
    /// address, the credentials, then the startup (server and user info, settings, translations,
    /// menu) and the shell with the app's menu.
    /// </summary>
    [Collection("Phone")]
    public class LoginTests
    {
        private readonly ServerFixture _server;

        public LoginTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>The apps whose Android head has its launcher activity in the build.</summary>
        public static IEnumerable<object[]> Apps => Phone.Heads
            .Where(head => Assembly.Load(head.Value).GetTypes().Any(type => type.GetCustomAttribute<ActivityAttribute>() != null))
            .Select(head => new object[] { head.Key });

        private static int Number(string screen, string element)
        {
            var lines = screen.Split('\n').Select(line => line.TrimEnd());
            var line = lines.FirstOrDefault(l => l.EndsWith(element)) ?? throw new InvalidOperationException("no '" + element + "' on\n" + screen);
            return int.Parse(line.Substring(0, line.IndexOf('.')).Trim());
        }

        private static string Tap(Phone phone, string element)
        {
            phone.Send("tap " + Number(phone.Screen(), element));
            return phone.Screen();
        }

        private static Phone ToAddress(string app, string address)
        {
            var phone = Phone.Start(app, Path.Combine(Path.GetTempPath(), "login-tests-" + Guid.NewGuid().ToString("N")));
            phone.Log = TextWriter.Null;
            Tap(phone, ": Agree & Continue");
            var screen = Tap(phone, ": Login");
            phone.Send("type " + Number(screen, "(Type the Synergy address here)") + " " + address);
            Tap(phone, ": Continue");
            return phone;
        }

        private static string Credentials(Phone phone, string user, string password)
        {
            var screen = phone.Screen();
            phone.Send("type " + Number(screen, "(Username)") + " " + user);
            phone.Send("type " + Number(screen, "(Password)") + " " + password);
            return Tap(phone, ": Login");
        }

        private Phone LogIn(string app)
        {
            var phone = ToAddress(app, _server.Url);
            // The shell: its menu button, or the menu itself where the first start opens it with a tip.
            var home = Credentials(phone, "jdevries", "harbour1");
            Assert.True(home.Contains("menu: open the menu") || home.Contains("menu: close the menu"), home);
            return phone;
        }

        [Theory]
        [MemberData(nameof(Apps))]
        public void TheAppLogsInToTheShellWithItsMenu(string app)
        {
            using (var phone = LogIn(app))
            {
                var info = IoC.Container.Resolve<IApplicationInfo>();
                Assert.Equal("Jan de Vries", info.UserInfo.FullName);
                Assert.NotNull(info.SynergySettings);

                var items = info.Menu.OfType<NavigationMenuItem>().ToList();
                Assert.Contains(items, item => item.ViewModelType == info.HomeViewModel);
                var menu = phone.Screen();
                if (menu.Contains("menu: open the menu"))
                {
                    menu = Tap(phone, "menu: open the menu");
                }
                Assert.Contains("Jan de Vries", menu);
                Assert.Contains("row: ", menu);
            }
        }

        [Fact]
        public void AWrongPasswordShowsTheErrorAndStaysOnTheCredentials()
        {
            using (var phone = ToAddress("expenses", _server.Url))
            {
                var alert = Credentials(phone, "jdevries", "harbour2");
                Assert.Contains("check your username and password", alert);

                Assert.Contains("Enter your credentials", Tap(phone, "button: Ok"));
            }
        }

        [Fact]
        public void AnAddressWhereNothingAnswersShowsTheConnectionError()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var closed = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            using (var phone = ToAddress("expenses", closed))
            {
                Assert.Contains("could not be reached", phone.Screen());
                Assert.Contains("Use QR Code", Tap(phone, "button: Ok"));
            }
        }

        /// <summary>
        /// The app keeps the time it went to sleep: a resume within two minutes goes on where it
        /// was, a resume more than two minutes later asks for the PIN, which leads back to where it was.
        /// </summary>
        [Fact]
        public void WithAPinSetASleepOfMoreThanTwoMinutesAsksForIt()
        {
            using (var phone = LogIn("expenses"))
            {
                Tap(phone, "menu: open the menu");
                Tap(phone, "(MenuView_Settings)");
                Tap(phone, "Lock app | PIN is off, Fingerprint disabled");
                Tap(phone, ": Protect with PIN");
                foreach (var digit in "12341234")
                {
                    Tap(phone, "button: " + digit);
                }
                phone.Send("back");
                Assert.Contains("PIN is on", phone.Screen());

                phone.Send("pause");
                phone.Send("resume");
                Assert.DoesNotContain("Enter your PIN", phone.Screen());

                phone.Send("pause");
                var suspended = typeof(CalvetroApplication).GetField("_suspendTime", BindingFlags.NonPublic | BindingFlags.Instance);
                suspended.SetValue(Xamarin.Forms.Application.Current, ((DateTime)suspended.GetValue(Xamarin.Forms.Application.Current)).AddMinutes(-3));
                phone.Send("resume");
                Assert.Contains("Enter your PIN", phone.Screen());

                foreach (var digit in "1234")
                {
                    Tap(phone, "button: " + digit);
                }
                Assert.Contains("Lock app | PIN is on", phone.Screen());
            }
        }
    }
}
