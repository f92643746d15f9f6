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
    /// The sign list and the work list (issue 36): Next on the sign list, work done locally after an
    /// order left the sign list, and the units of the work list's lines.
    /// </summary>
    public partial class FieldServiceJobsTests
    {
        private const string Job3 = "00000000-0000-0000-0042-000000000003";

        /// <summary>Tulip Foods' order, which stands on the sign list, with its tips closed and its actions open.</summary>
        private void OpenTulipActions()
        {
            var card = Tap("tap: Tue 15 Dec | 09:00 | 11:00 | Tulip Foods - Cold store pump check | Inspection | Tulip Foods | PMP-200 SN-2002 | On sign list");
            if (card.Contains("tap: Got it!"))
            {
                Tap("tap: Got it!");
            }

            Tap("tap: (RoundButtonView_btn)");
        }

        [Fact]
        public void TheSignListsNextIsDisabledWhileNoOrderIsChecked()
        {
            OpenTulipActions();
            Tap("tap: Sign list");
            var list = Tap("row: Tue 15 Dec | 09:00 | 11:00 | Tulip Foods - Cold store pump check | Peter Jansen");
            Assert.Contains("check: off", list);
            Assert.Contains("tap: (IconLabelButtonView_btnIcon) (disabled)", list);
        }

        /// <summary>An order taken off the sign list is open again on the server: an hour changed locally is uploaded.</summary>
        [Fact]
        public void WorkDoneLocallyAfterRemovingAnOrderFromTheSignListIsUploaded()
        {
            OpenTulipActions();
            Tap("tap: Remove from signlist");
            _phone.Send("back");
            Tap("menu: open the menu");
            Tap("tap: Online");
            var work = IoC.Container.Resolve<IWorkRepository>();
            Run(async () =>
            {
                var hourLine = (await work.GetMainCard(Guid.Parse(Job3), false)).Data.Lines.OfType<HourLine>().First();
                hourLine.Quantity = 3;
                return await work.UpdateHourLine(hourLine);
            });

            Run(() => work.SynchronizeWork());
            Assert.Equal(3, (double)Row("SMSJobDetail", Job3)["Quantity"]);
            Assert.DoesNotContain("Tulip Foods", Menu("Conflict list"));
        }

        [Fact]
        public void TheWorkListsLinesCarryTheirUnits()
        {
            var work = IoC.Container.Resolve<IWorkRepository>();
            var card = Run(async () =>
            {
                await work.GetWorkList(GroupTypes.All);
                return await work.GetMainCardFromDatabase(Guid.Parse(Job1), false);
            });
            Assert.Equal(new[] { "hour", "pcs" }, card.Lines.OrderBy(l => l is MaterialLine).Select(l => l.ItemUnit));
        }
    }
}
