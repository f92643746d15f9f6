using System;
using System.Linq;
using Xunit;
using static Apps.Jobs.Tests.Phones;

namespace Apps.Jobs.Tests
{
    /// <summary>HourEntry: what the engineer enters stays in the week, overdue and capacity lists.</summary>
    [Collection("Phones")]
    public class HourEntryFaultsTests
    {
        private readonly Device.Phone _phone;

        public HourEntryFaultsTests(Phones phones)
        {
            _phone = phones.LoggedIn("hourentry");
        }

        /// <summary>
        /// A new project-hours entry has its Account field without a warning, saves (its hour planning goes to the
        /// engineer to realize) and stays on its day after the week list is opened again.
        /// </summary>
        [Fact]
        public void ANewEntrySavesAndStaysOnItsDay()
        {
            Menu(_phone, "Hour Entries");
            Tap(_phone, "(RoundButtonView_btn)");
            var card = Tap(_phone, "Hour planning");
            if (card.Contains("(DrawerView, popup)"))
            {
                _phone.Send("back");
                card = _phone.Screen();
            }

            Tap(_phone, "Project | *");
            card = Tap(_phone, "Internal improvements");
            Assert.Contains("tap: Account", card);
            Assert.DoesNotContain("missing from your Hour entry definition", card);
            Tap(_phone, "Duration |");
            Send(_phone, "type N 3", "picker:");
            Tap(_phone, "Done");
            Send(_phone, "type N 2026-12-15", "date:");
            Send(_phone, "type N Seal check", "entry:");
            var week = Tap(_phone, "(IconLabelButtonView_btnIcon)");
            Assert.DoesNotContain("(alert)", week);

            week = Week(_phone, new DateTime(2026, 12, 14));
            Assert.Contains("group: TUE 15 DEC 2026 | 3:00 / 8:00", week);
            Assert.Contains("3:00 | hours | Seal check | Internal improvements | 12/15/2026", week);
        }

        /// <summary>A realized overdue row leaves the overdue list for good; the rows with hours left stay.</summary>
        [Fact]
        public void ARealizedOverdueRowLeavesTheOverdueList()
        {
            Menu(_phone, "Overdue");
            Send(_phone, "tap N", "(WeekListCell_btnRealize)", "Safety training");
            Assert.Contains("Your hours have been submitted", _phone.Screen());

            var list = Menu(_phone, "Overdue");
            Assert.DoesNotContain("Safety training", list);
            Assert.Contains("2:00 | remaining | Board meetings", list);
        }

        /// <summary>A week with nothing planned reads 0% completed, not NaN%.</summary>
        [Fact]
        public void AWeekWithNothingPlannedIsNoneCompleted()
        {
            Assert.Contains("Capacity Planning | 0% Completed | 0 h", Week(_phone, new DateTime(2026, 12, 21)));
        }
    }
}
