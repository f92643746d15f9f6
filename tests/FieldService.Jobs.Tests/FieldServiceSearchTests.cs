using System;
using System.Linq;
using System.Threading.Tasks;
using Calvetro.FieldService.Repositories;
using CyveTix.App;
using DryIoc;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FieldService.Jobs.Tests
{
    /// <summary>
    /// The item browsers' online searches, and the lists that say they are empty (issue 42).
    /// </summary>
    public partial class FieldServiceJobsTests
    {
        /// <summary>The server's search field takes part of the code, without case.</summary>
        [Fact]
        public void AnHourTypeSearchFindsPartOfTheCode()
        {
            OpenOrder();
            Tap("tap: (RoundButtonView_btn)");
            Tap("tap: Add Hour");
            Tap("tap: Item Code");
            Type("(Search)", "trv");
            var found = Tap("tap: (SearchOverlayView_btnSearch)");
            Assert.Contains("row: Travel hour | SRV-TRV", found);
            Assert.DoesNotContain("row: Service hour", found);
        }

        /// <summary>A search for part of the description, then its cancel, which lists each item once.</summary>
        [Fact]
        public void AMaterialSearchFindsPartOfTheDescriptionAndItsCancelListsEachItemOnce()
        {
            OpenOrder();
            Tap("tap: (RoundButtonView_btn)");
            Tap("tap: Add Material");
            Type("(Search)", "oil");
            var found = Tap("tap: (SearchOverlayView_btnSearch)");
            Assert.Contains("row: Hydraulic oil per litre", found);
            Assert.DoesNotContain("row: Centrifugal pump", found);

            var all = Tap("tap: (SearchOverlayView_btnCancel)");
            Assert.Equal(4, all.Split('\n').Count(l => l.Contains(". row: ")));
        }

        [Fact]
        public void AnOrdersDocumentsSayNoneAreDownloadedOnlyWhileNoneAre()
        {
            OpenOrder();
            Tap("tap: (IconLabelButtonView_btnIcon)");
            Assert.Contains("You have no documents downloaded yet", Tap("tap: Documents"));
            Tap("button: Search more online");
            Tap("tap: Leak report pump P-12 | 12/10/2026");
            Tap("tap: Download");
            _phone.Send("back");
            _phone.Send("back");
            _phone.Send("back");
            var documents = _phone.Screen();
            Assert.Contains("label: Available documents", documents);
            Assert.Contains("Leak report pump P-12", documents);
            Assert.DoesNotContain("You have no documents downloaded yet", documents);
        }

        [Fact]
        public void TheConflictListSaysNoDataOnlyWhileEmpty()
        {
            Assert.Contains("No Data Found", Menu("Conflict list"));
            Menu("Service List");
            Tap("menu: open the menu");
            Tap("tap: Online");
            var work = IoC.Container.Resolve<IWorkRepository>();
            Task.Run(async () =>
            {
                var hourLine = (await work.GetMainCard(Guid.Parse(Job1), false)).Data.Lines.OfType<Calvetro.FieldService.Models.HourLine>().First();
                hourLine.Quantity = 3;
                await work.UpdateHourLine(hourLine);
            }).GetAwaiter().GetResult();
            Server.Program.Store.Merge(Server.Program.Store.Get("SMSServiceActivity"), "00000000-0000-0000-0044-000000000001", new JObject { ["Status"] = "R" });

            Task.Run(() => work.SynchronizeWork()).GetAwaiter().GetResult();
            var conflicts = Menu("Conflict list");
            Assert.Contains("Bright Marine BV - Pump P-12 leaking", conflicts);
            Assert.DoesNotContain("No Data Found", conflicts);
        }
    }
}
