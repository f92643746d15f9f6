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

        /// <summary>The server's data lies in the week of 7 December 2026; the list opens on today's week.</summary>
        [Fact]
        public void TheWeekListsEachDaysHoursAndScheduleAndAnEntryOpensOnItsCard()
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

            Assert.Contains("07 Dec 2026 - 13 Dec 2026", week);
            Assert.Contains("group: MON 7 DEC 2026 | 8:00 / 8:00", week);
            Assert.Contains("Board meetings | 12/07/2026", week);

            var card = Tap(_phone, "Year plan 2027");
            Assert.Contains("label: Planned hours: 4:00", card);
            Assert.Contains("tap: Edit", card);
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
