using System;
using System.Linq;
using Xunit;
using static Apps.Jobs.Tests.Phones;

namespace Apps.Jobs.Tests
{
    /// <summary>HourEntry: the week's hours with the schedule, the overdue hours, the projects, and an hour entry's card.</summary>
    [Collection("Phones")]
    public class HourEntryJobsTests
    {
        private readonly Device.Phone _phone;

        public HourEntryJobsTests(Phones phones)
        {
            _phone = phones.LoggedIn("hourentry");
        }

        /// <summary>The week list on the week of 7 December 2026, where the server's hours lie; it opens on today's week.</summary>
        private string Week()
        {
            var week = Menu(_phone, "Hour Entries");
            var monday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
            var weeks = (monday - new DateTime(2026, 12, 7)).Days / 7;
            for (var i = 0; i < Math.Abs(weeks); i++)
            {
                // The arrows beside the week: the previous week, then the next.
                var arrows = week.Split('\n').Where(line => line.EndsWith("tap: (IconLabelButtonView_btnIcon)")).ToList();
                var arrow = arrows[weeks > 0 ? 0 : 1];
                _phone.Send("tap " + arrow.Substring(0, arrow.IndexOf('.')).Trim());
                week = _phone.Screen();
            }

            return week;
        }

        /// <summary>An entry's realize button submits its planned hours, which the day then counts.</summary>
        [Fact]
        public void RealizingAnEntrySubmitsItsPlannedHours()
        {
            var lines = Week().Split('\n').ToList();
            var realize = lines.Skip(lines.FindIndex(line => line.Contains("Year plan 2027"))).First(line => line.EndsWith("(WeekListCell_btnRealize)"));
            _phone.Send("tap " + realize.Substring(0, realize.IndexOf('.')).Trim());

            var week = _phone.Screen();
            Assert.Contains("Your hours have been submitted", week);
            Assert.Contains("group: WED 9 DEC 2026 | 12:00 / 8:00", week);
        }

        [Fact]
        public void TheWeekListsEachDaysHoursAndScheduleAndAnEntryOpensOnItsCard()
        {
            var week = Week();
            Assert.Contains("07 Dec 2026 - 13 Dec 2026", week);
            Assert.Contains("group: MON 7 DEC 2026 | 8:00 / 8:00", week);
            Assert.Contains("Board meetings | 12/07/2026", week);

            var card = Tap(_phone, "Year plan 2027");
            Assert.True(card.Contains("label: Year plan 2027"), card);
            Assert.Contains("label: Hour planning", card);
        }

        [Fact]
        public void TheOverdueHoursListTheEntriesWithHoursLeft()
        {
            var list = Menu(_phone, "Overdue");
            Assert.Contains("2:00 | remaining | Board meetings", list);
        }

        [Fact]
        public void TheProjectsListTheUsersProjects()
        {
            var list = Menu(_phone, "Projects");
            Assert.Contains("row: Internal improvements | PRJ-INT", list);
            Assert.Contains("row: Pump replacement Bright Marine | PRJ-001", list);
        }
    }
}
