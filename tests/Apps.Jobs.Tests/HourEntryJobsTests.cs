/*
 * These xUnit tests run in the "Phones" collection, and each test drives a phone logged in as
 * "hourentry" through the Week, Send, Tap and Menu helpers. They check the text each helper
 * returns by substring against fixed rows for the week of 7 Dec 2026.
 */
using System;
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
            // xUnit builds a new instance for every test, so each test fetches its phone here
            // again, while the Phones object is shared across the collection.
            _phone = phones.LoggedIn("hourentry");
        }

        /// <summary>An entry's realize button submits its planned hours, which the day then counts.</summary>
        [Fact]
        public void RealizingAnEntrySubmitsItsPlannedHours()
        {
            Week(_phone, new DateTime(2026, 12, 7));
            var week = Send(_phone, "tap N", "(WeekListCell_btnRealize)", "Year plan 2027");
            Assert.Contains("Your hours have been submitted", week);
            // The group line gives the day's hours, then its schedule, so after the realize
            // Wednesday must read 12:00 against 8:00.
            Assert.Contains("group: WED 9 DEC 2026 | 12:00 / 8:00", week);
        }

        [Fact]
        public void TheWeekListsEachDaysHoursAndScheduleAndAnEntryOpensOnItsCard()
        {
            var week = Week(_phone, new DateTime(2026, 12, 7));
            Assert.Contains("07 Dec 2026 - 13 Dec 2026", week);
            Assert.Contains("group: MON 7 DEC 2026 | 8:00 / 8:00", week);
            Assert.Contains("Board meetings | 12/07/2026", week);

            var card = Tap(_phone, "Year plan 2027");
            // Passing card as the message makes a failing check print the card's whole text.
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
