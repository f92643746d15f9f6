using System;
using System.Linq;
using Xunit;
using static Apps.Jobs.Tests.Phones;

namespace Apps.Jobs.Tests
{
    /// <summary>
    /// HourEntry as Peter Jansen, whose seeded plannings span days: what is entered on a day of a multi-day
    /// planning, days without a schedule, capacity hours and leave in the week list. Each test logs the phone off and in
    /// as him, and back as Jan de Vries when it ends.
    /// </summary>
    [Collection("Phones")]
    public partial class HourEntryWeekTests : IDisposable
    {
        private readonly Device.Phone _phone;

        public HourEntryWeekTests(Phones phones)
        {
            _phone = phones.LoggedIn("hourentry");
            Switch("Jan de Vries", "pjansen", "harbour3");
        }

        public void Dispose()
        {
            for (var i = 0; i < 3 && _phone.Screen().Contains("(alert)"); i++)
            {
                _phone.Send("back");
            }

            Switch("Peter Jansen", "jdevries", "harbour1");
        }

        /// <summary>Logs the user off (from the menu's user) and the other in on the same server.</summary>
        private void Switch(string from, string user, string password)
        {
            Tap(_phone, "open the menu");
            var drawer = Tap(_phone, from + " |");
            var address = drawer.Split('\n').First(l => l.Contains("| Log off")).Split(" | ")[2];
            Send(_phone, "tap N", "tap: Log off");
            Tap(_phone, "Continue");
            LogIn(_phone, address, user, password);
        }

        /// <summary>Picks the hours and minutes in the open duration picker.</summary>
        private string Duration(int hours, int minutes)
        {
            Send(_phone, "type N " + hours, "picker:");
            Send(_phone, "type N " + minutes, "picker:", "", 1);
            return Tap(_phone, "Done");
        }

        /// <summary>A new hour planning from the request types (PSA), from one day to another.</summary>
        private void NewPlanning(string description, string start, string end, int hours)
        {
            Menu(_phone, "Hour Entries");
            Tap(_phone, "(RoundButtonView_btn)");
            Tap(_phone, "Hour planning | 4");
            Send(_phone, "type N " + description, "entry:", "Description");
            Send(_phone, "type N " + start, "date:", "Start |");
            Send(_phone, "type N " + end, "date:", "End |");
            Send(_phone, "type N " + hours, "entry:", "row: Hours");
            Assert.DoesNotContain("(alert)", Tap(_phone, "Save"));
        }

        /// <summary>A new leave from the request types, from one day to another.</summary>
        private void NewLeave(string description, string start, string end)
        {
            Tap(_phone, "(RoundButtonView_btn)");
            Tap(_phone, "Leave | 1");
            Send(_phone, "type N " + description, "entry:", "Description");
            Send(_phone, "type N " + start, "date:", "Start |");
            Send(_phone, "type N " + end, "date:", "End |");
            Tap(_phone, "Save");
        }

        /// <summary>Hours on a planning from the capacity list, on a day of the week of 14 December; the list after Save.</summary>
        private string CapacityEntry(string planning, string day, int hours, int minutes, string description)
        {
            Week(_phone, new DateTime(2026, 12, 14));
            Tap(_phone, "Capacity Planning |");
            Tap(_phone, planning);
            Send(_phone, "type N " + day, "date:");
            Tap(_phone, "Duration |");
            Duration(hours, minutes);
            Send(_phone, "type N " + description, "entry:");
            return Tap(_phone, "Save");
        }

        /// <summary>Monday's 4:30 on "Pump replacement - engineering" (7-11 December, 12 of 16 hours entered on Monday, none realized).</summary>
        private void RealizeMondayOfThePumpEngineering()
        {
            if (!Week(_phone, new DateTime(2026, 12, 7)).Contains("(disabled)"))
            {
                Send(_phone, "tap N", " | hours", "MON 7 DEC 2026");
                Assert.Contains("Your hours have been submitted", Duration(4, 30));
            }
        }

        [Fact]
        public void HoursEnteredOnADayOfAMultiDayPlanningShowOnThatDayAfterAReload()
        {
            RealizeMondayOfThePumpEngineering();
            var week = Week(_phone, new DateTime(2026, 12, 7));
            Assert.Contains("row: 4:30 | hours | Pump replacement - engineering | Bright Marine BV | 12/07/2026", week);
            Assert.Contains("row: 0:00 | hours | Pump replacement - engineering | Bright Marine BV | 12/08/2026", week);
        }

        /// <summary>The day counted 8 hours realized before, not the planning's 12 still to realize: Monday's 4:30 add to them.</summary>
        [Fact]
        public void ADaysHeaderCountsTheHoursRealizedOnce()
        {
            RealizeMondayOfThePumpEngineering();
            Assert.Contains("group: MON 7 DEC 2026 | 12:30 / 8:00", Week(_phone, new DateTime(2026, 12, 7)));
        }

        [Fact]
        public void AWeekWithAPlanningOverDaysWithoutAScheduleOpens()
        {
            NewPlanning("Stock count", "2026-11-28", "2026-11-29", 5);
            var week = Week(_phone, new DateTime(2026, 11, 23));
            Assert.DoesNotContain("(alert)", week);
            Assert.Contains("group: FRI 27 NOV 2026", week);
        }

        [Fact]
        public void RealizingADayOfAPlanningRealizesItsOtherDays()
        {
            NewPlanning("Pump alignment", "2026-12-16", "2026-12-17", 4);
            Week(_phone, new DateTime(2026, 12, 14));
            var week = Send(_phone, "tap N", "(WeekListCell_btnRealize)", "Pump alignment | 12/16/2026");
            Assert.Contains("Your hours have been submitted", week);
            var lines = week.Split('\n').ToList();
            Assert.EndsWith("(WeekListCell_btnRealize) (disabled)", lines.Skip(lines.FindIndex(l => l.Contains("Pump alignment | 12/17/2026"))).First(l => l.Contains("(WeekListCell_btnRealize)")));
        }

        [Fact]
        public void HoursAddedFromACapacityRowCountOnItsPlanning()
        {
            var list = CapacityEntry("Pump replacement - installation", "2026-12-15", 2, 30, "Seal kit preparation");
            Assert.Contains("Pump replacement - installation | Bright Marine BV | Pump replacement Bright Marine | 12/14/2026 - 12/18/2026 | Planned hours: 24:00 | Completed: 2:30", list);
            Assert.DoesNotContain("Seal kit preparation", list);
        }

        [Fact]
        public void LeaveShowsInTheWeekAndStaysOutOfTheCapacityList()
        {
            Week(_phone, new DateTime(2026, 12, 14));
            NewLeave("Family day", "2026-12-16", "2026-12-16");

            Assert.Contains("row: Family day | Leave", Week(_phone, new DateTime(2026, 12, 14)));
            Assert.DoesNotContain("Family day", Tap(_phone, "Capacity Planning |"));
        }
    }
}
