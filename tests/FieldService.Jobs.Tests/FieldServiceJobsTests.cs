using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Calvetro.FieldService.Repositories;
using CyveTix.App;
using CyveTix.DataSources.Interfaces;
using Device;
using DryIoc;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FieldService.Jobs.Tests
{
    /// <summary>
    /// FieldService's jobs on the phone, logged in as the service engineer (pjansen), whose service
    /// orders the server holds: each menu item, the service order card and what its buttons open.
    /// </summary>
    public partial class FieldServiceJobsTests : IDisposable
    {
        // Each test has its own server, so what one test writes is not seen by the next; it keeps
        // the first one's address, as the app keeps what it learnt of the server in statics.
        private static string _url = "http://127.0.0.1:0";
        /// <summary>
        /// Started per test; several tests stop it partway through to make the phone's next server
        /// call fail, and Dispose stops it again.
        /// </summary>
        private readonly Microsoft.AspNetCore.Builder.WebApplication _server;
        private readonly Phone _phone;

        public FieldServiceJobsTests()
        {
            _server = Server.Program.Start(new[] { "--urls", _url });
            _url = _server.Urls.First();
            // A new GUID-named data folder per test, so the phone's local database and settings
            // start empty each time.
            _phone = Phone.Start("fieldservice", Path.Combine(Path.GetTempPath(), "fs-jobs-" + Guid.NewGuid().ToString("N")));
            _phone.Log = TextWriter.Null;
            global::Jobs.Shared.PhoneSteps.LogIn(_phone, _url, "pjansen", "harbour3");
            // The first start opens the menu on the tip about local mode.
            Tap(": Got it!");
            // Leaves the service list showing, which TheServiceListShowsTheEngineersOrders reads
            // directly without any further tap.
            Tap("menu: close the menu");
        }

        public void Dispose()
        {
            // The popup stack outlives the phone; the next test's phone starts without popups.
            var popups = Rg.Plugins.Popup.Services.PopupNavigation.Instance;
            // The pop is started on the main thread and its task is discarded rather than awaited;
            // with an empty stack nothing is started.
            Android.App.Instrumentation.RunOnMainSync(() => _ = popups.PopupStack.Count > 0 ? popups.PopAllAsync(false) : null);
            _phone.Dispose();
            _server.StopAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// The phone's screen text has one element per line, such as "7. tap: Sign now"; the first
        /// line whose trimmed text ends with the element gives its number, here 7, and no match
        /// throws with the whole screen for diagnosis. A caller may pass a screen it already holds.
        /// </summary>
        private int Number(string element, string screen = null)
        {
            screen ??= _phone.Screen();
            var line = screen.Split('\n').Select(l => l.TrimEnd()).FirstOrDefault(l => l.EndsWith(element)) ?? throw new InvalidOperationException("no '" + element + "' on\n" + screen);
            return int.Parse(line.Substring(0, line.IndexOf('.')).Trim());
        }

        private string Tap(string element)
        {
            // Tapping changes the screen, so the fresh snapshot is returned for the caller to
            // assert on.
            _phone.Send("tap " + Number(element));
            return _phone.Screen();
        }

        private void Type(string element, string text)
        {
            _phone.Send("type " + Number(element) + " " + text);
        }

        private string Menu(string item)
        {
            // The side menu is opened only when closed, so Menu works from either state.
            if (_phone.Screen().Contains("menu: open the menu"))
            {
                Tap("menu: open the menu");
            }

            return Tap("row: " + item);
        }

        /// <summary>
        /// Needs the service list on screen; the text is the Pump P-12 order's whole card line.
        /// </summary>
        private string OpenOrder() => Tap("tap: 08:00 | 12:00 | Bright Marine BV - Pump P-12 leaking | Repair | Bright Marine BV | PMP-100 SN-1001");

        /// <summary>
        /// Reads the server's store directly, bypassing the phone, to check what a phone action
        /// actually saved.
        /// </summary>
        private static JObject Row(string set, string key) => Server.Program.Store.Find(Server.Program.Store.Get(set), key, null);

        /// <summary>
        /// The key the tests use for the Pump P-12 order in both SMSJob and SMSJobDetail.
        /// </summary>
        private const string Job1 = "00000000-0000-0000-0042-000000000001";

        [Fact]
        public void TheServiceListShowsTheEngineersOrders()
        {
            var screen = _phone.Screen();
            Assert.Contains("Bright Marine BV - Pump P-12 leaking", screen);
            Assert.Contains("Dune Logistics - Yearly maintenance", screen);
            Assert.Contains("Tulip Foods - Cold store pump check", screen);
            Assert.Contains("Bright Marine BV - Replace filter", screen);
        }

        [Fact]
        public void AServiceOrderShowsItsHoursAndMaterials()
        {
            var card = OpenOrder();
            Assert.Contains("label: Service order", card);
            Assert.Contains("row: Service hour | SRV-HR | 4:00", card);
            Assert.Contains("row: Mechanical seal 12 mm | SEAL-12 | 1", card);
        }

        /// <summary>A tapped line opens its editor, and saving keeps the line's end time.</summary>
        [Fact]
        public void AnHourLineIsSavedWithItsStartAndEnd()
        {
            OpenOrder();
            // The row shows its unit after the quantity, so "4:00 hour" names it fully.
            var editor = Tap("row: Service hour | SRV-HR | 4:00 hour");
            Assert.Contains("time: 12:00", editor);

            var card = Tap("button: Done");
            Assert.Contains("label: 08:00 - 12:00", card);
            // Saving with the editor's 12:00 end leaves the server row ending at 12:00 on the
            // order's day.
            Assert.Equal(new DateTime(2026, 12, 14, 12, 0, 0), (DateTime)Row("SMSJobDetail", Job1)["EndDate"]);
        }

        [Fact]
        public void AddingMaterialBrowsesTheItems()
        {
            OpenOrder();
            // The round button opens the card's actions, which hold the Add and Sign entries.
            Tap("tap: (RoundButtonView_btn)");
            var browser = Tap("tap: Add Material");
            Assert.Contains("row: Centrifugal pump 100 l/min", browser);
            Assert.Contains("row: Oil filter cartridge", browser);
        }

        /// <summary>Sign now: the delivery note with the order's lines, then the sign card.</summary>
        [Fact]
        public void SigningAnOrderShowsItsDeliveryNoteAndSignsItOnTheServer()
        {
            OpenOrder();
            Tap("tap: (RoundButtonView_btn)");
            var note = Tap("tap: Sign now");
            Assert.Contains("row: Service hour (08:00 - 12:00) | SRV-HR | 4:00", note);
            Assert.Contains("row: Mechanical seal 12 mm | SEAL-12 | 1", note);

            // On the delivery note this button moves on to the sign card.
            Tap("tap: (IconLabelButtonView_btnIcon)");
            Tap("tap: Finish");
            Assert.Contains("Signing was succesful.", Tap("button: Yes"));
            Assert.Contains("Bright Marine BV - Pump P-12 leaking", Tap("button: Ok"));
            // Signing reaches the server, not only the phone's screen.
            Assert.True((bool)Row("SMSJob", Job1)["Signed"]);
        }

        /// <summary>The sign card's e-mail browser lists the account's contacts that the server names.</summary>
        [Fact]
        public void TheSignCardsEmailBrowserListsTheContacts()
        {
            OpenOrder();
            Tap("tap: (RoundButtonView_btn)");
            Tap("tap: Sign now");
            Tap("tap: (IconLabelButtonView_btnIcon)");
            var browser = Tap("button: BrowseEmail");
            Assert.Contains("Anna Groot", browser);
        }

        [Fact]
        public void TheOrdersHistoryListsTheRealizedOrdersOfItsConfiguration()
        {
            OpenOrder();
            // On the order card the icon button opens the menu with History and Documents.
            Tap("tap: (IconLabelButtonView_btnIcon)");
            var history = Tap("tap: History");
            Assert.Contains("Bright Marine BV - Replace filter", history);
        }

        [Fact]
        public void AnOrdersDocumentIsListedAndDownloaded()
        {
            OpenOrder();
            Tap("tap: (IconLabelButtonView_btnIcon)");
            Tap("tap: Documents");
            var online = Tap("button: Search more online");
            Assert.Contains("Pump P-12 maintenance manual", online);
            Tap("tap: Leak report pump P-12 | 12/10/2026");
            Tap("tap: Download");
            // Two backs leave the download card and the online search, returning to the order's
            // document list.
            _phone.Send("back");
            _phone.Send("back");
            Assert.Contains("Leak report pump P-12", _phone.Screen());
        }

        [Fact]
        public void TheWorkflowInboxListsTheRequestsToActOnAndOpensThem()
        {
            var inbox = Menu("Workflow");
            Assert.Contains("Pump P-200 noisy | Service call | Approve", inbox);
            var card = Tap("tap: Pump P-12 leaking | Service call | Approve | Bright Marine BV | 12/08/2026");
            Assert.Contains("label: SERVICE CALL", card);
            Assert.Contains("tap: Approve", card);
        }

        [Fact]
        public void FilesSearchesTheDocumentsOnline()
        {
            Menu("Files");
            var online = Tap("button: Search more online");
            Assert.Contains("Service contract Bright Marine 2026", online);
            Assert.Contains("Leak report pump P-12", online);
        }

        [Fact]
        public void TheHourOverviewShowsTheDaysEnteredHours()
        {
            Menu("Hour overview");
            // The date field shows today's date, so it is found by that text and set to the seeded
            // day.
            _phone.Send("type " + Number("date: " + DateTime.Today.ToString("yyyy-MM-dd")) + " 2026-12-14");
            var overview = _phone.Screen();
            Assert.Contains("group: Entered hours | (07:00)", overview);
            Assert.Contains("5002 Dune Logistics - Yearly maintenance", overview);
        }

        [Fact]
        public void MasterDataIsDownloaded()
        {
            Menu("Master data");
            Tap(": Got it!");
            var data = Tap("button: Download");
            // The download runs on after the phone is idle.
            for (var wait = 0; wait < 20 && !data.Contains("tap: Downloaded | 2"); wait++)
            {
                System.Threading.Thread.Sleep(250);
                data = _phone.Screen();
            }

            // After 20 polls of 250 ms, about five seconds, the assertion fails on the last screen
            // read.
            Assert.Contains("tap: Downloaded | 2", data);
        }

        [Fact]
        public void TheRequestsListShowsTheUsersRequests()
        {
            var list = Menu("Requests");
            Assert.Contains("Pump P-12 leaking | Service call", list);
            Assert.Contains("Long weekend | Leave", list);
        }

        /// <summary>
        /// Jobs changed while working locally are sent on synchronising; the signed one, whose service
        /// activity is closed, is refused and moves to the conflict list.
        /// </summary>
        [Fact]
        public void AChangeTheServerRefusesMovesTheJobToTheConflictList()
        {
            // An empty conflict list at the start shows the later entry comes from this
            // synchronisation.
            Assert.Contains("No Data Found", Menu("Conflict list"));
            Menu("Service List");
            Tap("menu: open the menu");
            // Tapping Online switches the app into local mode, as the rating test confirms through
            // the FieldServiceLocal setting.
            Tap("tap: Online");
            // Changes go through the app's own repository, as its screens would, without driving
            // the hour editor.
            var work = IoC.Container.Resolve<IWorkRepository>();
            // The async calls run on the thread pool and the test blocks until both jobs are
            // updated.
            Task.Run(async () =>
            {
                foreach (var job in new[] { "00000000-0000-0000-0042-000000000004", "00000000-0000-0000-0042-000000000002" })
                {
                    var hourLine = (await work.GetMainCard(Guid.Parse(job), false)).Data.Lines.OfType<Calvetro.FieldService.Models.HourLine>().First();
                    // Any changed quantity marks the line as work to upload.
                    hourLine.Quantity = 3;
                    await work.UpdateHourLine(hourLine);
                }
            }).GetAwaiter().GetResult();

            // Only after this are the local changes sent; the assertions expect Replace filter
            // refused and Dune Logistics accepted.
            Task.Run(() => work.SynchronizeWork()).GetAwaiter().GetResult();
            var conflicts = Menu("Conflict list");
            Assert.Contains("Bright Marine BV - Replace filter", conflicts);
            Assert.DoesNotContain("Dune Logistics - Yearly maintenance", conflicts);
            Assert.DoesNotContain("No Data Found", conflicts);
        }

        /// <summary>A rating given while working locally is kept on the phone and sent with the next synchronisation.</summary>
        [Fact]
        public void ALocallyKeptRatingIsSentWhenTheWorkIsSynchronised()
        {
            Tap("menu: open the menu");
            Tap("tap: Online");
            Assert.True(IoC.Container.Resolve<ISettings>().GetBoolValue("FieldServiceLocal"));
            Task.Run(() => IoC.Container.Resolve<ISignRepository>().UpdateEvaluationScore(new[] { Job1 }.ToList(), 4)).GetAwaiter().GetResult();
            // The rating is still only on the phone: the server's score stays empty until
            // synchronising.
            Assert.Null((int?)Row("SMSJob", Job1)["EvaluationScore"]);

            Task.Run(() => IoC.Container.Resolve<IWorkRepository>().SynchronizeWork()).GetAwaiter().GetResult();
            // Lets the phone finish its work before the server row is read.
            _phone.WaitForIdle();
            Assert.Equal(4, (int?)Row("SMSJob", Job1)["EvaluationScore"]);
        }

        /// <summary>A job put on the sign list and given remarks while working locally is realized when the work is synchronised.</summary>
        [Fact]
        public void ALocallyRealizedJobWithNewRemarksIsRealizedWhenTheWorkIsSynchronised()
        {
            Tap("menu: open the menu");
            Tap("tap: Online");
            var work = IoC.Container.Resolve<IWorkRepository>();
            Run(async () =>
            {
                var card = (await work.GetMainCard(Guid.Parse(Job1), false)).Data;
                // The |= sets ToBeRealized on the card's own Status and passes that combined
                // value, so the card saved by UpdateRemarks below carries the flag too.
                await work.RealizeUnRealizeJob(card.JobDetailID, new Guid(card.JobHeaderID), card.Status |= Calvetro.FieldService.Models.Status.ToBeRealized);
                card.JobDetailRemarks = "Seal replaced";
                return await work.UpdateRemarks(card);
            });

            Run(() => work.SynchronizeWork());
            // Both the remarks and the realization arrive on the server in one synchronisation.
            Assert.Equal("Seal replaced", (string)Row("SMSJobDetail", Job1)["Notes"]);
            Assert.True((bool)Row("SMSJob", Job1)["ActualRealization"]);
        }

        /// <summary>A configuration save that cannot reach the server shows the error.</summary>
        [Fact]
        public void AConfigurationSaveThatCannotReachTheServerShowsTheError()
        {
            OpenOrder();
            Tap("tap: P-12 pump line | P-12 pump line | Basement");
            // Stopped after the configuration card opened, so only its save meets the unreachable
            // server.
            _server.StopAsync().GetAwaiter().GetResult();
            // The icon button saves the configuration; the failed call shows as an error popup.
            Assert.Contains("# Error", Tap("tap: (IconLabelButtonView_btnIcon)"));
            Tap("button: Ok");
        }

        /// <summary>A document removed on the server after its card opened is not downloaded; the card can try again.</summary>
        [Fact]
        public void ADocumentGoneFromTheServerLeavesItsCardReadyToDownload()
        {
            Menu("Files");
            Tap("button: Search more online");
            Tap("tap: Leak report pump P-12 | 12/10/2026");
            // Removed after the card has loaded, so the card still offers Download and the server
            // answers 404.
            Server.Program.Store.Delete(Server.Program.Store.Get("Document"), "00000000-0000-0000-0006-000000000010");
            Assert.Contains("404 Not Found", Tap("tap: Download"));
            // After the error the card must not remain in its downloading state.
            Assert.DoesNotContain("Downloading in progress", Tap("button: Ok"));
        }

        /// <summary>A day's update that cannot reach the server keeps the day's orders and closes its progress popup.</summary>
        [Fact]
        public void ADaysUpdateThatCannotReachTheServerKeepsTheDaysOrders()
        {
            Tap("menu: open the menu");
            Tap("tap: Online");
            Tap("menu: close the menu");
            _server.StopAsync().GetAwaiter().GetResult();

            // The line just after the "group: tomorrow" header is tapped, which starts an update
            // that cannot reach the server.
            _phone.Send("tap " + (global::Jobs.Shared.PhoneSteps.Number(_phone.Screen(), "group: tomorrow") + 1));
            // Dismissing the error must leave the service list with the orders already loaded.
            var list = Tap("button: Ok");
            Assert.Contains("label: Service List", list);
            Assert.Contains("Bright Marine BV - Pump P-12 leaking", list);
        }
    }
}
