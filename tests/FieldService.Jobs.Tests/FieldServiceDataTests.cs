using System;
using Xunit;

namespace FieldService.Jobs.Tests
{
    /// <summary>
    /// What the server's views give back of the engineer's entries (issue 36): a new line's hour type in
    /// the hour overview and a customer's own sign list.
    /// </summary>
    public partial class FieldServiceJobsTests
    {
        [Fact]
        public void ANewHourLinesTypeShowsInTheHourOverview()
        {
            OpenOrder();
            Tap("tap: (RoundButtonView_btn)");
            Tap("tap: Add Hour");
            Tap("row: Travel hour | SRV-TRV");
            Tap("button: Done");
            _phone.Send("back");
            Menu("Hour overview");
            _phone.Send("type " + Number("date: " + DateTime.Today.ToString("yyyy-MM-dd")) + " 2026-12-14");
            Assert.Contains("5001 Bright Marine BV - Pump P-12 leaking | Travel hour", _phone.Screen());
        }

        [Fact]
        public void ACustomersSignListHoldsOnlyItsOwnOrders()
        {
            OpenOrder();
            Tap("tap: (RoundButtonView_btn)");
            Tap("tap: Add to signlist");
            Tap("tap: Got it!");
            Tap("tap: (RoundButtonView_btn)");
            var list = Tap("tap: Sign list");
            Assert.Contains("Bright Marine BV - Pump P-12 leaking", list);
            Assert.DoesNotContain("Tulip Foods", list);
        }
    }
}
