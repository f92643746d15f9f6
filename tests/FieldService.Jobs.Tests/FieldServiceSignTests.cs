using System;
using System.Linq;
using Calvetro.FieldService.Helpers.Collections;
using Calvetro.FieldService.Models;
using Calvetro.FieldService.Repositories;
using CyveTix.App;
using DryIoc;
using Xunit;

namespace FieldService.Jobs.Tests
{
    /// <summary>
    /// The sign list and the work list: Next on the sign list, work done locally after an
    /// order left the sign list, and the units of the work list's lines.
    /// </summary>
    public partial class FieldServiceJobsTests
    {
        private const string Job3 = "00000000-0000-0000-0042-000000000003";

        /// <summary>An order of the service list, with its tips closed and its actions open.</summary>
        private void OpenActions(string order)
        {
            var card = Tap(order);
            if (card.Contains("tap: Got it!"))
            {
                Tap("tap: Got it!");
            }

            Tap("tap: (RoundButtonView_btn)");
        }

        /// <summary>Tulip Foods' order, which stands on the sign list, with its tips closed and its actions open.</summary>
        private void OpenTulipActions() => OpenActions("tap: Tue 15 Dec | 09:00 | 11:00 | Tulip Foods - Cold store pump check | Inspection | Tulip Foods | PMP-200 SN-2002 | On sign list");

        [Fact]
        public void TheSignListsNextIsDisabledWhileNoOrderIsChecked()
        {
            OpenTulipActions();
            Tap("tap: Sign list");
            var list = Tap("row: Tue 15 Dec | 09:00 | 11:00 | Tulip Foods - Cold store pump check | Peter Jansen");
            Assert.Contains("check: off", list);
            Assert.Contains("tap: (IconLabelButtonView_btnIcon) (disabled)", list);
        }

        /// <summary>
        /// Orders that are only on the sign list (Tulip Foods' seeded, Pump P-12 put there online) stay open on the
        /// server: taken off it in local mode, their changed hours are uploaded, and the removal after them.
        /// </summary>
        [Fact]
        public void WorkDoneLocallyAfterRemovingOrdersFromTheSignListIsUploaded()
        {
            const string pump = "tap: 08:00 | 12:00 | Bright Marine BV - Pump P-12 leaking | Repair | Bright Marine BV | PMP-100 SN-1001";
            OpenActions(pump);
            Tap("tap: Add to signlist");
            _phone.Send("back");
            Tap("menu: open the menu");
            Tap("tap: Online");
            Tap("menu: close the menu");
            foreach (var order in new[] { pump + " | On sign list", "tap: Tue 15 Dec | 09:00 | 11:00 | Tulip Foods - Cold store pump check | Inspection | Tulip Foods | PMP-200 SN-2002 | On sign list" })
            {
                OpenActions(order);
                Tap("tap: Remove from signlist");
                _phone.Send("back");
            }

            var work = IoC.Container.Resolve<IWorkRepository>();
            foreach (var job in new[] { Job1, Job3 })
            {
                Run(async () =>
                {
                    var hourLine = (await work.GetMainCard(Guid.Parse(job), false)).Data.Lines.OfType<HourLine>().First();
                    hourLine.Quantity = 3;
                    return await work.UpdateHourLine(hourLine);
                });
            }

            Run(() => work.SynchronizeWork());
            Assert.Equal(new[] { 3.0, 3.0 }, new[] { Job1, Job3 }.Select(job => (double)Row("SMSJobDetail", job)["Quantity"]));
            Assert.Equal(new bool?[] { false, false }, new[] { Job1, Job3 }.Select(job => (bool?)Row("SMSJob", job)["ActualRealization"]));
            var conflicts = Menu("Conflict list");
            Assert.DoesNotContain("Tulip Foods", conflicts);
            Assert.DoesNotContain("Pump P-12", conflicts);
        }

        [Fact]
        public void TheWorkListsLinesCarryTheirUnits()
        {
            var card = CardFromWorkList(Job1);
            Assert.Equal(new[] { "hour", "pcs" }, card.Lines.OrderBy(l => l is MaterialLine).Select(l => l.ItemUnit));
        }

        /// <summary>A sign list the server can't deliver shows the error and leaves Next disabled.</summary>
        [Fact]
        public void TheSignListReportsAServerItCannotReach()
        {
            OpenTulipActions();
            _server.StopAsync().GetAwaiter().GetResult();
            Assert.Contains("# Error", Tap("tap: Sign list"));
            Assert.Contains("tap: (IconLabelButtonView_btnIcon) (disabled)", Tap("button: Ok"));
        }
    }
}
