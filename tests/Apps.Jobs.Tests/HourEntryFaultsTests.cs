using System;
using System.Linq;
using Xunit;
using static Apps.Jobs.Tests.Phones;

namespace Apps.Jobs.Tests
{
    /// <summary>HourEntry (issue 32): what the engineer enters stays in the week, overdue and capacity lists.</summary>
    [Collection("Phones")]
    public class HourEntryFaultsTests
    {
        private readonly Device.Phone _phone;

        public HourEntryFaultsTests(Phones phones)
        {
            _phone = phones.LoggedIn("hourentry");
        }

        /// <summary>The week list opened anew on the week of the given Monday (it opens on today's week).</summary>
        private string Week(DateTime monday)
        {
            var week = Menu(_phone, "Hour Entries");
            var today = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
            var weeks = (today - monday).Days / 7;
            for (var i = 0; i < Math.Abs(weeks); i++)
            {
                var arrows = week.Split('\n').Where(line => line.EndsWith("tap: (IconLabelButtonView_btnIcon)")).ToList();
                var arrow = arrows[weeks > 0 ? 0 : 1];
                _phone.Send("tap " + arrow.Substring(0, arrow.IndexOf('.')).Trim());
                week = _phone.Screen();
            }

            return week;
        }

        /// <summary>Sends the command to the first element that ends with the text after the line holding the given text.</summary>
        private void Send(string command, string element, string after = "")
        {
            var lines = _phone.Screen().Split('\n').ToList();
            var line = lines.Skip(lines.FindIndex(l => l.Contains(after))).First(l => l.EndsWith(element) || l.Contains(". " + element));
            _phone.Send(command.Replace("N", line.Substring(0, line.IndexOf('.')).Trim()));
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
            Send("type N 3", "picker:");
            Tap(_phone, "Done");
            Send("type N 2026-12-15", "date:");
            Send("type N Seal check", "entry:");
            var week = Tap(_phone, "(IconLabelButtonView_btnIcon)");
            Assert.DoesNotContain("(alert)", week);

            week = Week(new DateTime(2026, 12, 14));
            Assert.Contains("group: TUE 15 DEC 2026 | 3:00 / 8:00", week);
            Assert.Contains("3:00 | hours | Seal check | Internal improvements | 12/15/2026", week);
        }

        /// <summary>A realized overdue row leaves the overdue list for good; the rows with hours left stay.</summary>
        [Fact]
        public void ARealizedOverdueRowLeavesTheOverdueList()
        {
            Menu(_phone, "Overdue");
            Send("tap N", "(WeekListCell_btnRealize)", "Safety training");
            Assert.Contains("Your hours have been submitted", _phone.Screen());

            var list = Menu(_phone, "Overdue");
            Assert.DoesNotContain("Safety training", list);
            Assert.Contains("2:00 | remaining | Board meetings", list);
        }

        /// <summary>Hours added from a capacity planning row save and show in the capacity list.</summary>
        [Fact]
        public void HoursAddedToACapacityPlanningShowInTheCapacityList()
        {
            Week(new DateTime(2026, 12, 7));
            Tap(_phone, "Capacity Planning |");
            Tap(_phone, "Board meetings");
            Tap(_phone, "Duration |");
            Send("type N 1", "picker:");
            Tap(_phone, "Done");
            Send("type N 2026-12-10", "date:");
            Send("type N Minutes", "entry:");
            var list = Tap(_phone, "Save");
            Assert.DoesNotContain("(alert)", list);
            Assert.Contains("Minutes | Internal improvements | 12/10/2026 - 12/10/2026 | Planned hours: 0:00 | Completed: 1:00", list);
        }

        /// <summary>A week with nothing planned reads 0% completed, not NaN%.</summary>
        [Fact]
        public void AWeekWithNothingPlannedIsNoneCompleted()
        {
            Assert.Contains("Capacity Planning | 0% Completed | 0 h", Week(new DateTime(2026, 12, 21)));
        }
    }
}
