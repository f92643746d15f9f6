using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Calvetro.FieldService.Helpers.Collections;
using Calvetro.FieldService.Repositories;
using CyveTix.App;
using DryIoc;
using Xunit;

namespace FieldService.Jobs.Tests
{
    /// <summary>
    /// What the engineer enters on a service order: hour and material lines, problem and
    /// solution, photos and files, signing; and the order's history.
    /// </summary>
    public partial class FieldServiceJobsTests
    {
        private const string Job2 = "00000000-0000-0000-0042-000000000002";

        private string OpenDune() => Tap("tap: 13:00 | 16:00 | Dune Logistics - Yearly maintenance | Maintenance | Dune Logistics | PMP-200 SN-2001");

        /// <summary>The hour-type browser may stand over the hour line: it takes the service hour.</summary>
        private string TakeServiceHour(string screen) => screen.Contains("Hour types") ? Tap("row: Service hour | SRV-HR") : screen;

        private static T Run<T>(Func<Task<T>> work) => Task.Run(work).GetAwaiter().GetResult();

        /// <summary>The order's card as the phone keeps it once it has loaded the server's work list.</summary>
        private static Calvetro.FieldService.Models.MainCard CardFromWorkList(string job) => Run(async () =>
        {
            var work = IoC.Container.Resolve<IWorkRepository>();
            await work.GetWorkList(GroupTypes.All);
            return await work.GetMainCardFromDatabase(Guid.Parse(job), false);
        });

        /// <summary>A picture in the phone's media folder, which the camera and the file picker hand on.</summary>
        private static void MediaPicture(string name)
        {
            var media = Path.Combine(Xamarin.Essentials.Host.DataFolder.Location, "media");
            Directory.CreateDirectory(media);
            File.WriteAllBytes(Path.Combine(media, name), Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEElEQVR4nGP4z8AARAwQCgAf7gP9i18U1AAAAABJRU5ErkJggg=="));
        }

        /// <summary>Adds a line from the card's add button: Add Hour or Add Material, its item's row, Done.</summary>
        private string AddLine(string add, string item)
        {
            Tap("tap: (RoundButtonView_btn)");
            Tap("tap: " + add);
            Tap(item);
            return Tap("button: Done");
        }

        [Fact]
        public void AnAddedHourLineShowsOnTheCardWithItsMaterialAndCountsInTheHourOverview()
        {
            OpenDune();
            Tap("tap: (RoundButtonView_btn)");
            TakeServiceHour(Tap("tap: Add Hour"));
            var card = TakeServiceHour(Tap("button: Done"));
            Assert.Contains("row: Service hour | SRV-HR | 1:00", card);
            Assert.Contains("row: Oil filter cartridge | FLT-01 | 1", card);

            // The card loaded line by line keeps them too.
            var lines = Run(async () => (await IoC.Container.Resolve<IWorkRepository>().GetMainCard(Guid.Parse(Job2), false)).Data.Lines);
            Assert.Equal(new[] { "FLT-01", "SRV-HR", "SRV-HR" }, lines.Select(l => l.ItemCode).OrderBy(c => c));

            _phone.Send("back");
            Menu("Hour overview");
            _phone.Send("type " + Number("date: " + DateTime.Today.ToString("yyyy-MM-dd")) + " 2026-12-14");
            Assert.Contains("group: Entered hours | (08:00)", _phone.Screen());
        }

        /// <summary>The next start reads the order, with its problem's note, from the server's work list.</summary>
        [Fact]
        public void AChosenSolutionIsKeptForTheNextStart()
        {
            OpenDune();
            Tap("tap: MAINT | Maintenance");
            Tap("button: ChangeSolution");
            Assert.Contains("label: DONE - Maintenance done", Tap("row: Maintenance done | DONE"));
            Tap("tap: (IconLabelButtonView_btnIcon)");

            var card = CardFromWorkList(Job2);
            Assert.Equal(("MAINT", "Planned maintenance", "DONE", "Maintenance done"), (card.ProblemCode, card.ProblemNote, card.SolutionCode, card.SolutionDescription));
        }

        [Fact]
        public void APhotoFromTheCameraAndAFileAreUploadedWithTheOrder()
        {
            MediaPicture("pump.png");
            OpenDune();
            Tap("tap: (RoundButtonView_btn)");
            Tap("tap: Photo");
            Tap("button: Camera");
            var photos = Tap("button: Original");
            Tap("button: File");
            photos = Tap("button: Original");
            Assert.Equal(2, photos.Split('\n').Count(l => l.Contains("(PhotoCell_btnDelete)")));

            Type("(empty)", "Pump photos");
            Assert.Contains("Images uploaded successfully", Tap("button: Save"));
            var store = Server.Program.Store;
            var document = store.Rows(store.Get("Document"), null).Single(d => (string)d["Subject"] == "Pump photos");
            Assert.Equal(2, store.Rows(store.Get("DocumentAttachment"), null).Count(a => (string)a["DocumentID"] == (string)document["ID"] && ((string)a["Content"]).Length > 0));
        }

        /// <summary>
        /// The sign pad's Done stays disabled while nothing is drawn; two addresses picked from the
        /// contacts sign the order, which the list and the card then show as signed.
        /// </summary>
        [Fact]
        public void AnOrderSignedForTwoPickedAddressesShowsAsSigned()
        {
            OpenOrder();
            Tap("tap: (RoundButtonView_btn)");
            Tap("tap: Sign now");
            Tap("tap: (IconLabelButtonView_btnIcon)");
            Assert.Contains("tap: (IconLabelButtonView_btnIcon) (disabled)", Tap("button: SignatureTapped"));
            _phone.Send("back");

            Tap("button: BrowseEmail");
            Tap("row: Anna Groot | anna@bright.example");
            Tap("button: BrowseEmail");
            Assert.Contains("entry: \"anna@bright.example;bram@bright.example\"", Tap("row: Bram van Dijk | bram@bright.example"));
            Tap("tap: Finish");
            Assert.Contains("Signing was succesful.", Tap("button: Yes"));
            Tap("button: Ok");
            Assert.Contains("label: SIGNED", Tap("tap: 08:00 | 12:00 | Bright Marine BV - Pump P-12 leaking | Repair | Bright Marine BV | PMP-100 SN-1001 | Signed"));
        }

        [Fact]
        public void AnOrdersHistoryLeavesTheOrderItselfOut()
        {
            Tap("tap: Wed 9 Dec | 08:00 | 10:00 | Bright Marine BV - Replace filter | Maintenance | Bright Marine BV | PMP-100 SN-1001 | Signed");
            Tap("tap: (IconLabelButtonView_btnIcon)");
            var history = Tap("tap: History");
            Assert.Contains("label: History", history);
            Assert.DoesNotContain("Replace filter", history);
        }

        /// <summary>A start set past the line's end keeps the line's hours: the end follows the start.</summary>
        [Fact]
        public void AStartSetPastTheEndKeepsTheLinesHours()
        {
            OpenOrder();
            Tap("row: Service hour | SRV-HR | 4:00 hour");
            Type("time: 08:00", "13:00");
            Assert.Contains("label: 13:00 - 17:00", Tap("button: Done"));
            var line = Row("SMSJobDetail", Job1);
            Assert.Equal((4.0, new DateTime(2026, 12, 14, 17, 0, 0)), ((double)line["Quantity"], (DateTime)line["EndDate"]));
        }
    }
}
