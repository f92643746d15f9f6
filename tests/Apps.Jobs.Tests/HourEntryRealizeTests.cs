using System;
using Xunit;
using static Apps.Jobs.Tests.Phones;

namespace Apps.Jobs.Tests
{
    /// <summary>HourEntry: the plain realize button realizes the planned hours, and a new entry takes its project's account.</summary>
    [Collection("Phones")]
    public class HourEntryRealizeTests
    {
        private readonly Device.Phone _phone;

        public HourEntryRealizeTests(Phones phones)
        {
            _phone = phones.LoggedIn("hourentry");
        }

        /// <summary>A planning whose realized hours are 0 realizes its planned hours (6 h) with the plain button.</summary>
        [Fact]
        public void ThePlainRealizeButtonRealizesThePlannedHours()
        {
            Week(_phone, new DateTime(2026, 12, 14));
            var week = Send(_phone, "tap N", "(WeekListCell_btnRealize)", "Budget review");
            Assert.Contains("Your hours have been submitted", week);
            Assert.Contains("6:00 | hours | Budget review", week);
        }

        /// <summary>A new entry shows its project's account once the project is picked, and saves with it.</summary>
        [Fact]
        public void ANewEntryTakesItsProjectsAccount()
        {
            Menu(_phone, "Hour Entries");
            Tap(_phone, "(RoundButtonView_btn)");
            if (Tap(_phone, "Hour planning").Contains("(DrawerView, popup)"))
            {
                _phone.Send("back");
            }

            Tap(_phone, "Project | *");
            Assert.Contains("tap: Account | Bright Marine BV", Tap(_phone, "Pump replacement Bright Marine"));
            Tap(_phone, "Duration |");
            Send(_phone, "type N 2", "picker:");
            Tap(_phone, "Done");
            Send(_phone, "type N 2026-12-17", "date:");
            Send(_phone, "type N Pump inspection", "entry:");
            Assert.DoesNotContain("(alert)", Tap(_phone, "(IconLabelButtonView_btnIcon)"));

            Assert.Contains("Pump inspection | Bright Marine BV | Pump replacement Bright Marine | 12/17/2026", Week(_phone, new DateTime(2026, 12, 14)));
        }
    }
}
