/*
 * Starts the synergy app on its own temporary data folder, logs in against the shared server's
 * address and walks the settings screen, asserting on the screen text each tap returns. Tests that
 * check persistence reuse the folder: the first phone quits, and a second Start on the same folder
 * must show the saved homepage, the hidden menu row or the what's-new page without a new login.
 * Settings dismisses the menu-order tip whenever it shows, so callers always get the settings
 * rows; the tip test opens the screen by hand to see the tip itself. Some checks read the app's
 * settings straight from IoC.Container.
 */
using System;
using System.IO;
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
    /// <summary>
    /// The rows of the settings screen beyond the PIN, notifications and terms: each does its job
    /// on the phone, in Synergy, whose menu the user may edit.
    /// </summary>
    [Collection("Phone")]
    public class SettingsRowsTests
    {
        /// <summary>
        /// Text that only the tip's screen carries; its presence decides whether Settings must
        /// dismiss the tip first.
        /// </summary>
        private const string Tip = "Change the menu order here.";

        private readonly ServerFixture _server;

        public SettingsRowsTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// A fresh name on every call, built from a new GUID, so no test inherits another test's
        /// login or settings.
        /// </summary>
        private static string Folder() => Path.Combine(Path.GetTempPath(), "settings-rows-" + Guid.NewGuid().ToString("N"));

        private static Phone Start(string folder, TextWriter log = null)
        {
            var phone = Phone.Start("synergy", folder);
            // Without a writer from the caller, the phone's log is discarded; the navigate test
            // passes a StringWriter so it can read the log back.
            phone.Log = log ?? TextWriter.Null;
            return phone;
        }

        private Phone LogIn(string folder = null, TextWriter log = null)
        {
            // A folder is passed in only where a second Start must reuse it.
            var phone = Start(folder ?? Folder(), log);
            PhoneSteps.LogIn(phone, _server.Url, "mbakker", "harbour2");
            return phone;
        }

        private static string Menu(Phone phone) => Tap(phone, "menu: open the menu");

        /// <summary>Settings, with the menu-order tip taken away where it shows.</summary>
        private static string Settings(Phone phone)
        {
            Menu(phone);
            var screen = Tap(phone, "(MenuView_Settings)");
            // Dismissing the tip also keeps it away on later visits in the same folder, so only
            // the first call there taps Got it.
            return screen.Contains(Tip) ? Tap(phone, ": Got it!") : screen;
        }

        [Fact]
        public void AHomepageChosenInSettingsOpensOnTheNextStart()
        {
            var folder = Folder();
            using (var phone = LogIn(folder))
            {
                Settings(phone);
                // Opens the homepage picker; the row's text shows the current choice, which is
                // Timeline before the change.
                Tap(phone, "Homepage | Timeline");
                Tap(phone, "row: Accounts");
                // Back returns to settings, whose row must now name the new homepage.
                phone.Send("back");
                Assert.Contains("Homepage | Accounts", phone.Screen());
                // Quitting ends this phone before the second one starts on the same folder.
                phone.Send("quit");
            }

            using (var phone = Start(folder))
            {
                // No login happens here, so this label proves that both the session and the chosen
                // homepage were kept.
                Assert.Contains("label: Accounts", phone.Screen());
            }
        }

        [Fact]
        public void AThemeChosenInSettingsIsAppliedAndShown()
        {
            using (var phone = LogIn())
            {
                Settings(phone);
                Tap(phone, "Theme | Synergy");
                Assert.Contains("Theme | Dark", Tap(phone, "row: Dark"));
                // Besides the row's text, the stored theme is compared as the enum's integer
                // value.
                Assert.Equal((int)ThemeHelper.Theme.Dark, IoC.Container.Resolve<ICoreSettings>().SelectedTheme);
            }
        }

        [Fact]
        public void AMenuItemHiddenInTheEditorLeavesTheMenu()
        {
            var folder = Folder();
            using (var phone = LogIn(folder))
            {
                Settings(phone);
                var editor = Tap(phone, "tap: Edit Menu");
                // Taps the element numbered one after the Groups row; after saving, only Groups is
                // gone while Chats stays.
                phone.Send("tap " + (Number(editor, "row: Groups") + 1));
                Tap(phone, ": Save");
                var menu = Menu(phone);
                Assert.DoesNotContain("row: Groups", menu);
                Assert.Contains("row: Chats", menu);
                phone.Send("quit");
            }

            using (var phone = Start(folder))
            {
                // The hidden row must stay hidden after a restart on the same folder.
                Assert.DoesNotContain("row: Groups", Menu(phone));
            }
        }

        /// <summary>"Got it!" keeps the tip away; Reset Tips brings it back.</summary>
        [Fact]
        public void TheSettingsTipStaysDismissedUntilTipsAreReset()
        {
            using (var phone = LogIn())
            {
                Menu(phone);
                Assert.Contains(Tip, Tap(phone, "(MenuView_Settings)"));
                Tap(phone, ": Got it!");
                Menu(phone);
                // Going to Timeline and back makes settings open afresh, so the tip's absence is
                // not a leftover of the same screen.
                Tap(phone, "row: Timeline");
                Menu(phone);
                Assert.DoesNotContain(Tip, Tap(phone, "(MenuView_Settings)"));

                // Reset Tips answers with a message; after another round trip through Timeline,
                // the tip must show again.
                Assert.Contains("We will show all the tips again!", Tap(phone, ": Reset Tips"));
                Menu(phone);
                Tap(phone, "row: Timeline");
                Menu(phone);
                Assert.Contains(Tip, Tap(phone, "(MenuView_Settings)"));
            }
        }

        [Fact]
        public void TheMenuEntriesAndFeedbackRowsOpenTheirPages()
        {
            using (var phone = LogIn())
            {
                Settings(phone);
                Assert.Contains("CHOOSE YOUR HOMEPAGE", Tap(phone, "Menu Entries | Change your menu entries"));
                phone.Send("back");
                Assert.Contains("(Type your feedback here)", Tap(phone, ": Feedback"));
            }
        }

        [Fact]
        public void LoggingOffInSettingsGoesBackToWelcome()
        {
            using (var phone = LogIn())
            {
                Settings(phone);
                Assert.Contains("Are you sure you want to log off?", Tap(phone, ": Log off"));
                Assert.Contains("Agree & Continue", Tap(phone, "button: Continue"));
            }
        }

        /// <summary>The app's notes of this version; what's new shows them once after an update.</summary>
        [Fact]
        public void TheReleaseNotesShowUnderVersionInformationAndOnceAfterAnUpdate()
        {
            var folder = Folder();
            using (var phone = LogIn(folder))
            {
                Settings(phone);
                var versions = Tap(phone, ": Version Information");
                Assert.Contains("Version 1.0.0", versions);
                Assert.Contains("The first version of this app.", versions);
                // As an older version of the app leaves it.
                IoC.Container.Resolve<ICoreSettings>().LastSeenWhatsNewVersion = "0.9";
                phone.Send("quit");
            }

            using (var phone = Start(folder))
            {
                Assert.Contains("What's new", phone.Screen());
                // Ok closes what's new and lands on the shell with its menu.
                Assert.Contains("menu: open the menu", Tap(phone, ": Ok"));
            }
        }

        /// <summary>The maps app chosen under the default apps is the one that an account's Navigate opens.</summary>
        [Fact]
        public void NavigateOnAnAccountOpensTheMapsAppChosenInSettings()
        {
            // Collects the phone's log, where the launch of another app appears as an intent line.
            var log = new StringWriter();
            using (var phone = LogIn(log: log))
            {
                var settings = Settings(phone);
                // The email default is checked, still unchanged, before the navigation app is
                // chosen.
                Assert.Contains("Email | Email", settings);
                Tap(phone, "Navigation | Maps");
                Assert.Contains("Navigation | Google Maps", Tap(phone, "tap: Google Maps"));
                Menu(phone);
                Tap(phone, "row: Accounts");
                Tap(phone, "row: Bright Marine BV");
                Tap(phone, "tap: Navigate");
                // The intent carries the account's street address URL-escaped, in the navigation
                // scheme of the maps app chosen above.
                Assert.Contains("intent: android.intent.action.VIEW google.navigation:q=Havenweg%2012", log.ToString());
            }
        }
    }
}
