/*
 * Adds four week-list tests to the partial HourEntryWeekTests class, which logs in as its second
 * user before each test and back afterwards. Each test builds its data with the class's
 * NewPlanning, CapacityEntry and NewLeave helpers. It then reads the screen text the phone
 * returns, using Line to pick out single day headers and rows to compare.
 */
using System;
using System.Linq;
using Xunit;
using static Apps.Jobs.Tests.Phones;

namespace Apps.Jobs.Tests
{
    /// <summary>
    /// HourEntry as Peter Jansen: a day's total reads the same right after a realize and after a reload, a
    /// planning's own realize keeps the hours added to it from the capacity list, a leave shows its hours on each of its
    /// days, and the days after the seeded schedules have one.
    /// </summary>
    public partial class HourEntryWeekTests
    {
        /// <summary>
        /// Returns the first trimmed screen line that holds start; First throws when no line does,
        /// which fails the test.
        /// </summary>
        private string Line(string screen, string start) => screen.Split('\n').Select(l => l.Trim()).First(l => l.Contains(start));

        [Fact]
        public void ADaysHeaderReadsTheSameAfterAPlainRealizeAndAfterAReload()
        {
            NewPlanning("Valve check", "2026-12-18", "2026-12-18", 3);
            var before = Line(Week(_phone, new DateTime(2026, 12, 14)), "group: FRI 18 DEC 2026");
            // The realize returns the updated week, so its header must already differ from the one
            // read before.
            var after = Line(Send(_phone, "tap N", "(WeekListCell_btnRealize)", "Valve check | 12/18/2026"), "group: FRI 18 DEC 2026");
            Assert.NotEqual(before, after);
            // Opening the week again reloads it, and the header must match the one shown straight
            // after the realize.
            Assert.Equal(after, Line(Week(_phone, new DateTime(2026, 12, 14)), "group: FRI 18 DEC 2026"));
        }

        [Fact]
        public void APlanningsOwnRealizeKeepsTheHoursAddedFromTheCapacityList()
        {
            NewPlanning("Pump overhaul", "2026-12-14", "2026-12-18", 10);
            CapacityEntry("Pump overhaul", "2026-12-15", 2, 30, "Bearing check");

            Week(_phone, new DateTime(2026, 12, 14));
            // Taps the hours button on the planning's first-day row, which opens the duration
            // picker.
            Send(_phone, "tap N", " | hours", "Pump overhaul | 12/14/2026");
            Assert.Contains("Your hours have been submitted", Duration(4, 0));
            // 4:00 realized plus the 2:30 from the capacity list gives 6:30 completed, and 10:00
            // planned minus 6:30 leaves 3:30 remaining.
            Assert.Contains("3:30 | remaining | Pump overhaul | 12/14/2026 - 12/18/2026 | Planned hours: 10:00 | Completed: 6:30", Tap(_phone, "Capacity Planning |"));
        }

        [Fact]
        public void ALeaveOverTwoDaysShowsEachDaysHours()
        {
            Week(_phone, new DateTime(2026, 12, 14));
            NewLeave("Training course", "2026-12-17", "2026-12-18");

            var week = Week(_phone, new DateTime(2026, 12, 14));
            // Cutting the screen at each day's header makes Line find the leave row under that
            // day, not the first one in the week.
            Assert.EndsWith("| 8:00", Line(week.Substring(week.IndexOf("group: THU 17 DEC 2026")), "row: Training course | Leave"));
            Assert.EndsWith("| 8:00", Line(week.Substring(week.IndexOf("group: FRI 18 DEC 2026")), "row: Training course | Leave"));
        }

        [Fact]
        public void DaysAfterTheSeededSchedulesHaveOneAndListTheirEntries()
        {
            NewPlanning("Commissioning", "2026-12-19", "2026-12-22", 4);
            var week = Week(_phone, new DateTime(2026, 12, 21));
            Assert.Contains("group: MON 21 DEC 2026 | 0:00 / 8:00", week);
            Assert.Contains("row: 0:00 | hours | Commissioning | 12/21/2026", week);
            Assert.Contains("row: 0:00 | hours | Commissioning | 12/22/2026", week);
            Assert.Contains("group: FRI 25 DEC 2026 | 0:00 / 0:00", week);
        }
    }
}
