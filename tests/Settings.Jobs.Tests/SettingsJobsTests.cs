using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.DataSources.Interfaces;
using Device;
using DryIoc;
using Xunit;
using Jobs.Shared;
using static Jobs.Shared.PhoneSteps;

namespace Settings.Jobs.Tests
{
    /// <summary>The apps run one at a time: each keeps its application and container in statics.</summary>
    [CollectionDefinition("Phone", DisableParallelization = true)]
    public class PhoneCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// The jobs of the settings screen that the menu opens, and of the account screen under the
    /// menu's user, run on the phone against the server after logging in.
    /// </summary>
    [Collection("Phone")]
    public class SettingsJobsTests
    {
        private readonly ServerFixture _server;

        public SettingsJobsTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>The apps whose Android head has its launcher activity in the build.</summary>
        public static IEnumerable<object[]> Apps => Phone.Heads
            .Where(head => Assembly.Load(head.Value).GetTypes().Any(type => type.GetCustomAttribute<ActivityAttribute>() != null))
            .Select(head => new object[] { head.Key });

        private static void Digits(Phone phone, string digits)
        {
            foreach (var digit in digits)
            {
                Tap(phone, "button: " + digit);
            }
        }

        private static string Folder() => Path.Combine(Path.GetTempPath(), "settings-jobs-" + Guid.NewGuid().ToString("N"));

        private static Phone Start(string app, string folder)
        {
            var phone = Phone.Start(app, folder);
            phone.Log = TextWriter.Null;
            return phone;
        }

        private Phone LogIn(string app, string folder = null)
        {
            var phone = Start(app, folder ?? Folder());
            PhoneSteps.LogIn(phone, _server.Url, "jdevries", "harbour1");
            return phone;
        }

        /// <summary>Opens the menu, unless the first start has opened it already.</summary>
        private static string Menu(Phone phone)
        {
            var screen = phone.Screen();
            return screen.Contains("menu: open the menu") ? Tap(phone, "menu: open the menu") : screen;
        }

        private static string Settings(Phone phone)
        {
            Menu(phone);
            return Tap(phone, "(MenuView_Settings)");
        }

        [Theory]
        [MemberData(nameof(Apps))]
        public void LoggingOffFromTheAccountScreenLeadsBackToWelcomeOnAFreshStart(string app)
        {
            var folder = Folder();
            using (var phone = LogIn(app, folder))
            {
                Menu(phone);
                var account = Tap(phone, "Jan de Vries");
                Assert.Contains(_server.Url, account);
                Assert.Contains("Are you sure you want to log off?", Tap(phone, ": Log off"));
                Assert.Contains("Agree & Continue", Tap(phone, "button: Continue"));
                phone.Send("quit");
            }

            using (var phone = Start(app, folder))
            {
                Assert.Contains("Agree & Continue", phone.Screen());
            }
        }

        /// <summary>The switch lets taps through to its row, which asks for the new PIN first.</summary>
        [Fact]
        public void ThePinSwitchAsksForAPinAsItsRowDoes()
        {
            using (var phone = LogIn("expenses"))
            {
                Settings(phone);
                Tap(phone, "Lock app | PIN is off");
                Assert.Contains("Choose a PIN", Tap(phone, "switch: off"));
                Digits(phone, "43214321");
                Assert.Contains("switch: on", phone.Screen());
                Assert.Equal("4321", IoC.Container.Resolve<ICoreSettings>().GetPINCode().Result);
                phone.Send("back");
            }
        }

        [Fact]
        public void ChangingThePinAsksForTheCurrentOneAndRemovingItTakesTheNewOne()
        {
            using (var phone = LogIn("expenses"))
            {
                Settings(phone);
                Tap(phone, "Lock app | PIN is off");
                Tap(phone, ": Protect with PIN");
                Digits(phone, "12341234");

                Assert.Contains("Enter your current PIN", Tap(phone, ": Change PIN"));
                Digits(phone, "123455555555");
                Assert.Equal("5555", IoC.Container.Resolve<ICoreSettings>().GetPINCode().Result);

                Assert.Contains("Enter your current PIN", Tap(phone, ": Protect with PIN"));
                Digits(phone, "1234");
                Assert.Contains("Wrong PIN, try again", phone.Screen());
                Digits(phone, "5555");
                Assert.Contains("switch: off", phone.Screen());
                phone.Send("back");
                Assert.Contains("Lock app | PIN is off", phone.Screen());
            }
        }

        /// <summary>Chat's notifications show as a switch on their row; a tap on the row turns them off.</summary>
        [Fact]
        public void ANotificationTurnedOffStaysOffAfterARestart()
        {
            var folder = Folder();
            using (var phone = LogIn("synergy", folder))
            {
                Settings(phone);
                Assert.Contains("Chat | Off", Tap(phone, "Chat | On"));
                phone.Send("quit");
            }

            using (var phone = Start("synergy", folder))
            {
                Assert.Contains("Chat | Off", Settings(phone));
            }
        }

        /// <summary>Workflow notifications on a server of version 260 or later have a page of their own.</summary>
        [Fact]
        public void WorkflowNotificationsOpenTheirSettingsPage()
        {
            using (var phone = LogIn("obvodex"))
            {
                Settings(phone);
                Assert.Contains("Enable workflow notifications", Tap(phone, "Workflow | On"));
            }
        }

        /// <summary>FieldService's own theme follows the system: "Same as system" stands once, as that theme, and stays chosen.</summary>
        [Fact]
        public void FieldServiceListsSameAsSystemOnceAsItsOwnTheme()
        {
            using (var phone = LogIn("fieldservice"))
            {
                Settings(phone);
                Tap(phone, "Theme | Same as system");
                Tap(phone, "row: Dark");
                Assert.Single(Tap(phone, "Theme | Dark").Split('\n'), line => line.Contains("row: Same as system"));
                Assert.Contains("Theme | Same as system", Tap(phone, "row: Same as system"));
                Assert.Equal((int)ThemeHelper.Theme.Switch, IoC.Container.Resolve<ICoreSettings>().SelectedTheme);
                // Opened again, the chosen row is selected: a tap on it leaves the drawer open.
                Tap(phone, "Theme | Same as system");
                Assert.Contains("(DrawerView_btnCancel)", Tap(phone, "row: Same as system"));
            }
        }

        [Fact]
        public void TheTermsLicensesAndVersionPagesOpen()
        {
            using (var phone = LogIn("hourentry"))
            {
                Settings(phone);
                Assert.Contains("web: (page)", Tap(phone, ": End User License Agreement"));
                phone.Send("back");
                Assert.Contains("web: (page)", Tap(phone, ": Privacy Statement"));
                phone.Send("back");
                Assert.Contains("row: Xamarin.Forms |", Tap(phone, ": Licenses"));
                phone.Send("back");
                Assert.Contains("group: Version", Tap(phone, ": Version Information"));
            }
        }
    }
}
