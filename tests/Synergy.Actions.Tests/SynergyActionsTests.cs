using System;
using System.IO;
using System.Linq;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.Synergy.Interfaces;
using Device;
using DryIoc;
using Newtonsoft.Json.Linq;
using Xunit;
using static Jobs.Shared.PhoneSteps;

namespace Synergy.Actions.Tests
{
    /// <summary>The server stand-in in the test process and Jan de Vries's logged-in data folder.</summary>
    public sealed class ServerFixture : IDisposable
    {
        private readonly Microsoft.AspNetCore.Builder.WebApplication _server = Server.Program.Start(new[] { "--urls", "http://127.0.0.1:0" });
        private string _folder;

        public string LoggedIn()
        {
            if (_folder == null)
            {
                _folder = Path.Combine(Path.GetTempPath(), "synergy-actions-" + Guid.NewGuid().ToString("N"));
                using (var phone = Phone.Start("synergy", _folder))
                {
                    phone.Log = TextWriter.Null;
                    Assert.Contains("menu: open the menu", LogIn(phone, _server.Urls.First(), "jdevries", "harbour1"));
                }
            }
            return _folder;
        }

        public void Dispose() => _server.StopAsync().GetAwaiter().GetResult();
    }

    [CollectionDefinition("Phone", DisableParallelization = true)]
    public class PhoneCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>Synergy's write jobs, run on the phone as Jan de Vries against the server: the result is checked on the server and in the list.</summary>
    [Collection("Phone")]
    public class SynergyActionsTests
    {
        private readonly ServerFixture _fixture;

        public SynergyActionsTests(ServerFixture fixture)
        {
            _fixture = fixture;
        }

        internal static void Type(Phone phone, string element, string text) => phone.Send("type " + Number(phone.Screen(), element) + " " + text);

        private static JObject Row(string set, string field, string value) =>
            Server.Program.Store.Get(set).Rows.FirstOrDefault(r => (string)r[field] == value);

        /// <summary>Starts Synergy logged in and opens the menu item with that identifier (from View All where the menu doesn't show it).</summary>
        internal Phone Open(string identifier)
        {
            var phone = Phone.Start("synergy", _fixture.LoggedIn());
            phone.Log = TextWriter.Null;
            var info = IoC.Container.Resolve<IApplicationInfo>();
            var item = info.EditableMenu.Concat(info.Menu).OfType<NavigationMenuItem>().First(i => i.Identifier == identifier);
            var caption = Translator.Translate(item.TermId, item.Caption).Trim();
            if (!Tap(phone, "menu: open the menu").Contains("row: " + caption + "\n"))
            {
                Tap(phone, ": View All");
            }
            Tap(phone, "row: " + caption);
            return phone;
        }
    
        private static JObject Request(string description) => Row("Request", "Description", description);

        /// <summary>Approving moves the request on to its processing and takes it out of the approver's inbox.</summary>
        [Fact]
        public void ApprovingFromTheInboxMovesTheRequestOn()
        {
            using (var phone = Open("Workflow"))
            {
                Tap(phone, "tap: Long weekend | Leave");
                Assert.Contains("tap: Process | Peter Jansen", Tap(phone, "tap: Approve"));
                Assert.Equal(1, (int)Request("Long weekend")["Status"]);
                phone.Send("back");
                Assert.DoesNotContain("Long weekend", phone.Screen());
            }
        }

        /// <summary>A reject asks for the remark that it needs first. The card sends its dates as days: the times that the request had stay (the approval used to move it to midnight).</summary>
        [Fact]
        public void RejectingKeepsTheRequestsTimes()
        {
            using (var phone = Open("Workflow"))
            {
                Tap(phone, "tap: Christmas holiday | Leave");
                Assert.Contains("tap: Cancel", Tap(phone, "tap: Reject"));
                Tap(phone, "tap: Remarks");
                Type(phone, "editor: (empty)", "Office closed that week");
                Tap(phone, "(IconLabelButtonView_btnIcon)");
                Assert.Contains("label: Rejected", Tap(phone, "tap: Reject"));
                var request = Request("Christmas holiday");
                Assert.Equal(3, (int)request["Status"]);
                Assert.Equal(new DateTime(2026, 12, 28, 9, 0, 0), (DateTime)request["StartDate"]);
                Assert.Equal(new DateTime(2026, 12, 31, 17, 0, 0), (DateTime)request["EndDate"]);
            }
        }

        /// <summary>Requests' "+" opens the type browser; the new card, saved, reaches the server and heads the list.</summary>
        [Fact]
        public void ANewRequestIsSavedAndListed()
        {
            using (var phone = Open("Requests"))
            {
                Tap(phone, "tap: (RoundButtonView_btn)");
                Tap(phone, "row: Service call | 8");
                Type(phone, "entry: (empty)", "Pump noise at Tulip Foods");
                Type(phone, "date: ", "2026-12-14");
                var list = Tap(phone, "tap: Save");
                Assert.Contains("row: Pump noise at Tulip Foods | Service call | Approve", list);
                Assert.Equal(1001, (int)Request("Pump noise at Tulip Foods")["PersonID"]);
            }
        }

        /// <summary>A new time off is saved with the hours of its working days taken off, and the list shows it.</summary>
        [Fact]
        public void ANewTimeOffIsSavedWithItsHoursAndListed()
        {
            using (var phone = Open("TimeOff"))
            {
                Tap(phone, "tap: (RoundButtonView_btn)");
                Type(phone, "entry: (empty)", "Ski trip");
                phone.Send("type " + Number(phone.Screen(), "date: ") + " 2027-02-01");
                phone.Send("type " + (Number(phone.Screen(), "tap: End") + 2) + " 2027-02-05");
                Assert.Contains("(40 hours)", phone.Screen());
                var list = Tap(phone, "tap: Save");
                Assert.Contains("Ski trip", list);
                Assert.Equal(-40, (double)Request("Ski trip")["DurationInHour"]);
            }
        }

        /// <summary>An expense claim saved from the Expense claim list's "+" reaches the server and the list.</summary>
        [Fact]
        public void ANewExpenseClaimIsSavedAndListed()
        {
            using (var phone = Open("ExpenseClaim"))
            {
                Tap(phone, "tap: (RoundButtonView_btn)");
                Type(phone, "entry: (empty)", "Taxi to Tulip Foods");
                Type(phone, "entry: (0)", "23");
                Type(phone, "entry: (00)", "50");
                phone.Send("type " + Number(phone.Screen(), "date: ") + " 2026-12-11");
                Assert.Contains("row: Taxi to Tulip Foods | Approve | 23.50", Tap(phone, "tap: Save"));
                Assert.Equal(23.5, (double)Request("Taxi to Tulip Foods")["Amount"]);
            }
        }

        /// <summary>A new memo saved from Documents' "+" heads the list (the list used to fail on its missing attachment count).</summary>
        [Fact]
        public void ANewDocumentIsSavedAndListed()
        {
            using (var phone = Open("Documents"))
            {
                Tap(phone, "tap: (RoundButtonView_btn)");
                Tap(phone, "row: Memo");
                Tap(phone, "tap: Info");
                Type(phone, "entry: (empty)", "Notes from the Tulip Foods visit");
                var list = Tap(phone, "tap: Save");
                Assert.DoesNotContain("(alert)", list);
                Assert.Contains("Notes from the Tulip Foods visit", list);
                Assert.NotNull(Row("Document", "Subject", "Notes from the Tulip Foods visit"));
            }
        }
    }
}
