/*
 * Runs the app's menu items against a server started in the test process. SynergyFixture starts
 * that server once for the Phone collection, logs each user in once and hands out that user's data
 * folder, so later starts open straight into the shell. Tests find screen elements by text with
 * Number and pass the number to Tap, which sends the tap and returns the new screen; other test
 * classes reuse both through a static import. Open looks up a menu item's caption in the running
 * app's IApplicationInfo, so tests name menu items by identifier. The collection runs without
 * parallelism because the fixture's folder cache and the server store are shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.Synergy.Interfaces;
using Device;
using DryIoc;
using Xunit;

namespace Synergy.Jobs.Tests
{
    /// <summary>
    /// The server stand-in in the test process, and one logged-in data folder per user: a start on
    /// it skips the login and opens Synergy's shell.
    /// </summary>
    public sealed class SynergyFixture : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port; the address actually bound is read back later
        /// through Urls.
        /// </summary>
        private readonly Microsoft.AspNetCore.Builder.WebApplication _server = Server.Program.Start(new[] { "--urls", "http://127.0.0.1:0" });
        /// <summary>
        /// Maps a user name to that user's logged-in data folder; it is filled on first use and
        /// never cleared, so each user logs in only once per run.
        /// </summary>
        private readonly Dictionary<string, string> _folders = new Dictionary<string, string>();

        public string LoggedIn(string user, string password)
        {
            if (!_folders.TryGetValue(user, out var folder))
            {
                // A new GUID in the folder name keeps folders apart across runs.
                folder = Path.Combine(Path.GetTempPath(), "synergy-jobs-" + user + "-" + Guid.NewGuid().ToString("N"));
                // This phone exists only to log in; disposing it leaves the session stored in the
                // folder.
                using (var phone = Phone.Start("synergy", folder))
                {
                    phone.Log = TextWriter.Null;
                    // The login must end on the shell with its menu; otherwise the assertion
                    // throws and the folder is not cached.
                    Assert.Contains("menu: open the menu", global::Jobs.Shared.PhoneSteps.LogIn(phone, _server.Urls.First(), user, password));
                }
                _folders[user] = folder;
            }
            return folder;
        }

        /// <summary>Starts Synergy logged in as the user and opens the menu's row with that caption.</summary>
        public Phone Open(string user, string password, string caption)
        {
            var phone = Phone.Start("synergy", LoggedIn(user, password));
            phone.Log = TextWriter.Null;
            // Both taps go through Number, so a missing menu or caption throws with the screen
            // text.
            SynergyJobsTests.Tap(phone, "menu: open the menu");
            SynergyJobsTests.Tap(phone, "row: " + caption);
            return phone;
        }

        /// <summary>
        /// Stops the server synchronously when the collection's tests are done.
        /// </summary>
        public void Dispose() => _server.StopAsync().GetAwaiter().GetResult();
    }

    /// <summary>
    /// Classes in the Phone collection share one SynergyFixture and never run at the same time.
    /// </summary>
    [CollectionDefinition("Phone", DisableParallelization = true)]
    public class PhoneCollection : ICollectionFixture<SynergyFixture>
    {
    }

    /// <summary>
    /// Each item of Synergy's menu, opened from the menu (or its View All list) after logging in,
    /// shows the server's rows; where a row opens a card, the card opens.
    /// </summary>
    [Collection("Phone")]
    public class SynergyJobsTests
    {
        /// <summary>
        /// Declared const so it can appear in the InlineData attributes, whose arguments must be
        /// compile-time constants.
        /// </summary>
        private const string Jan = "jdevries";
        /// <summary>
        /// Open looks passwords up by user name here, so a user name that is not listed throws
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, string> Passwords = new Dictionary<string, string>
        {
            [Jan] = "harbour1", ["mbakker"] = "harbour2", ["pjansen"] = "harbour3",
        };

        private readonly SynergyFixture _fixture;

        public SynergyJobsTests(SynergyFixture fixture)
        {
            _fixture = fixture;
        }

        internal static int Number(string screen, string element)
        {
            // Lines are trimmed at the end and matched by suffix, so when several lines end with
            // the element, the first one wins.
            var line = screen.Split('\n').Select(l => l.TrimEnd()).FirstOrDefault(l => l.EndsWith(element))
                ?? throw new InvalidOperationException("no '" + element + "' on\n" + screen);
            // The number is the text before the first dot; for example, a line reading 12. row:
            // Accounts gives 12.
            return int.Parse(line.Substring(0, line.IndexOf('.')).Trim());
        }

        internal static string Tap(Phone phone, string element)
        {
            // The screen is read just before tapping, so the number belongs to what is shown at
            // that moment.
            phone.Send("tap " + Number(phone.Screen(), element));
            return phone.Screen();
        }

        /// <summary>Starts Synergy logged in as the user and taps the menu item with that identifier.</summary>
        private Phone Open(string user, string identifier, string location = null)
        {
            var folder = _fixture.LoggedIn(user, Passwords[user]);
            if (location != null)
            {
                // Written before the start so that the app reads this location; only the Nearby
                // test passes one.
                File.WriteAllText(Path.Combine(folder, "location.txt"), location);
            }

            var phone = Phone.Start("synergy", folder);
            phone.Log = TextWriter.Null;
            // Resolved after the start, from the container that the app running in this process
            // has filled.
            var info = IoC.Container.Resolve<IApplicationInfo>();
            // The editable menu is searched before the fixed one; First throws when no navigation
            // item has this identifier.
            var item = info.EditableMenu.Concat(info.Menu).OfType<NavigationMenuItem>().First(i => i.Identifier == identifier);
            // The caption is translated the way the menu shows it, then trimmed so it matches the
            // row text.
            var caption = Translator.Translate(item.TermId, item.Caption).Trim();
            var menu = Tap(phone, "menu: open the menu");
            // The trailing newline makes this match only a row whose text is exactly the caption;
            // items missing from the short menu are reached through View All.
            if (!menu.Contains("row: " + caption + "\n"))
            {
                Tap(phone, ": View All");
            }
            Tap(phone, "row: " + caption);
            return phone;
        }

        /// <summary>
        /// Each case gives the user, the menu item's identifier and row texts that must all appear
        /// on the item's first screen; the Reports case lists only one.
        /// </summary>
        [Theory]
        [InlineData(Jan, "TimeLine", "Board meeting moved to Tuesday.", "We won the cold store pump order at Tulip Foods!")]
        [InlineData(Jan, "Groups", "Service team", "Management")]
        [InlineData(Jan, "Chats", "Jan de Vries, Sophie Visser", "Jan de Vries, Maria Bakker, Peter Jansen")]
        [InlineData(Jan, "TimeOff", "Christmas holiday", "Summer holiday")]
        [InlineData(Jan, "SickLeave", "Dentist", "Flu")]
        [InlineData(Jan, "ExpenseClaim", "Hotel Düsseldorf", "Train tickets customer visit")]
        [InlineData(Jan, "Payroll", "Payslip November 2026", "Payslip October 2026")]
        [InlineData(Jan, "PersonalFiles", "Employment contract", "First aid certificate")]
        [InlineData(Jan, "Employees", "Maria Bakker", "Peter Jansen")]
        [InlineData(Jan, "Documents", "Quotation service contract 2027", "Welcome letter Tulip Foods")]
        [InlineData(Jan, "Notes", "Ideas for the year plan", "Board meeting prep")]
        [InlineData(Jan, "Projects", "Pump replacement Bright Marine", "Internal improvements")]
        [InlineData(Jan, "Items", "PMP-100", "SEAL-12")]
        [InlineData(Jan, "Reports", "Opportunities by stage")]
        [InlineData("pjansen", "Weeklist", "Pump replacement - engineering")]
        [InlineData("pjansen", "Overduelist", "Pump replacement - engineering")]
        public void TheMenuItemShowsTheServersRows(string user, string identifier, params string[] rows)
        {
            using (var phone = Open(user, identifier))
            {
                var screen = phone.Screen();
                foreach (var row in rows)
                {
                    Assert.Contains(row, screen);
                }
            }
        }

        /// <summary>The inbox's row opens the request's card: its loader fetches the request first.</summary>
        [Fact]
        public void WorkflowListsTheInboxAndARowOpensTheRequestCard()
        {
            using (var phone = Open(Jan, "Workflow"))
            {
                Assert.Contains("Christmas holiday", phone.Screen());
                // The row's full text is matched, so the claim, its type, action, account and date
                // must all be shown.
                var card = Tap(phone, "tap: Train tickets customer visit | Expense claim | Approve | Dune Logistics | 12/05/2026");
                Assert.Contains("row: Amount | EUR 84.50", card);
                Assert.Contains("tap: Approve", card);
            }
        }

        /// <summary>Requests lists the user's own; a new request's account browser lists each account once.</summary>
        [Fact]
        public void RequestsListsTheUsersRequestsAndANewOnesBrowserListsEachAccountOnce()
        {
            using (var phone = Open(Jan, "Requests"))
            {
                var list = phone.Screen();
                Assert.Contains("Office network check", list);
                Assert.Contains("Dentist", list);

                // Starts a new request and picks its type before opening the account browser.
                Tap(phone, "tap: (RoundButtonView_btn)");
                Tap(phone, "row: Service call | 8");
                var browser = Tap(phone, "tap: Account");
                // Back leaves the browser; the screen captured before it is checked afterwards.
                phone.Send("back");
                // Exactly one line may end with this account's row, so an account listed twice
                // fails the test.
                Assert.Single(browser.Split('\n'), line => line.EndsWith("row: Bright Marine BV"));
                Assert.Contains("row: Nordwave Tech", browser);
            }
        }

        /// <summary>An account's card shows its social links and contacts (the contact list reads the main-contact flag).</summary>
        [Fact]
        public void AccountsOpenTheCardWithItsContactsAndSocialLinks()
        {
            using (var phone = Open(Jan, "Accounts"))
            {
                Assert.Contains("Dune Logistics", phone.Screen());
                Tap(phone, "row: Bright Marine BV | Customer | Rotterdam");
                Assert.Contains("Bram van Dijk", Tap(phone, "tap: Contacts"));
                phone.Send("back");
                Assert.Contains("row: LinkedIn | bright-marine", Tap(phone, "tap: Social"));
            }
        }

        /// <summary>An account's edit screen lists its section tiles; a tile opens that section's fields.</summary>
        [Fact]
        public void AccountEditTilesOpenTheirSectionsFields()
        {
            using (var phone = Open(Jan, "Accounts"))
            {
                Tap(phone, "row: Tulip Foods | Customer | Amsterdam");
                Tap(phone, "tap: Edit");
                var section = Tap(phone, "row: Financial");
                Assert.Contains("label: FINANCIAL", section);
                Assert.Contains("row: Credit line", section);
            }
        }

        /// <summary>A contact's edit screen shows the contact's title from the server's title list.</summary>
        [Fact]
        public void ContactsOpenTheCardAndItsEditScreenWithTheTitle()
        {
            using (var phone = Open(Jan, "Contacts"))
            {
                Assert.Contains("Hugo Peeters", phone.Screen());
                Tap(phone, "row: Anna Groot | Purchasing manager | Bright Marine BV");
                var edit = Tap(phone, "tap: Edit");
                Assert.Contains("picker: \"Mrs.\"", edit);
                Assert.DoesNotContain("(alert)", edit);
            }
        }

        [Fact]
        public void NearbyListsTheUsersAccountsAroundTheDevicesLocation()
        {
            using (var phone = Open("mbakker", "Nearby", "51.92,4.48"))
            {
                var screen = phone.Screen();
                Assert.Contains("Bright Marine BV | 0 km - Rotterdam", screen);
            }
        }

        /// <summary>In month mode the calendar lists today's appointments.</summary>
        [Fact]
        public void CalendarListsTodaysAppointmentsInMonthMode()
        {
            using (var phone = Open(Jan, "Calendar"))
            {
                var screen = phone.Screen();
                // The tip shows only on the first visit in a folder shared by all of this user's
                // tests, so it is dismissed only when present.
                if (screen.Contains(": Got it!"))
                {
                    Tap(phone, ": Got it!");
                }
                phone.Send("tap 5");
                // In month mode, the screen must list this appointment.
                Assert.Contains("Maintenance contract 2027", Tap(phone, "tap: Month"));
            }
        }

        /// <summary>Surveys lists the open surveys of the week; a row opens the survey.</summary>
        [Fact]
        public void SurveysListTheWeeksOpenSurveys()
        {
            using (var phone = Open("pjansen", "Surveys"))
            {
                if (phone.Screen().Contains(": Got it!"))
                {
                    Tap(phone, ": Got it!");
                }
                Tap(phone, "tap: Show completed surveys | Yes");
                // The filter is set by an element number counted from the Started picker, then
                // applied.
                phone.Send("type " + (Number(phone.Screen(), "picker: \"Started\"") + 2) + " No");
                var list = Tap(phone, "tap: Apply");
                Assert.Contains("Site safety inspection", list);
            }
        }

        /// <summary>A forecast row opens its sales request in the forecast card.</summary>
        [Fact]
        public void OpportunitiesListTheUsersAndAForecastRowOpensItsRequest()
        {
            using (var phone = Open("mbakker", "Opportunities"))
            {
                Assert.Contains("Solar inverter service", phone.Screen());
                // The forecast row's full text includes its stage, account, close date and amount.
                var card = Tap(phone, "row: Maintenance contract 2027 | Proposal | Bright Marine BV | 01/31/2027 | EUR 24000.00");
                Assert.Contains("label: EUR 24000.00", card);
            }
        }

        /// <summary>A processed claim has no current stage left in its flow; it still opens on its card.</summary>
        [Fact]
        public void AProcessedClaimOpensOnItsCard()
        {
            // The claim's row in the server's store; Single throws unless exactly one request has
            // this description.
            var claim = Server.Program.Store.Get("Request").Rows.Single(r => (string)r["Description"] == "Hotel Düsseldorf");
            var status = claim["Status"];
            // Set to 2 only for this test; the card must then show PROCESSED.
            claim["Status"] = 2;
            try
            {
                using (var phone = Open(Jan, "ExpenseClaim"))
                {
                    // Uses the shared PhoneSteps.Tap with a bare caption instead of this class's
                    // Tap.
                    Assert.Contains("label: PROCESSED", global::Jobs.Shared.PhoneSteps.Tap(phone, "Hotel Düsseldorf"));
                }
            }
            finally
            {
                // Restores the old status even when the test fails, because the store is shared
                // with the rest of the collection.
                claim["Status"] = status;
            }
        }
    }
}
