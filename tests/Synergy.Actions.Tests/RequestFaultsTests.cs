using System;
using System.IO;
using System.Linq;
using Device;
using Xunit;
using static Jobs.Shared.PhoneSteps;

namespace Synergy.Actions.Tests
{
    /// <summary>Requests, expense claims and remarks as a new user meets them, on the phone as Jan de Vries.</summary>
    [Collection("Phone")]
    public class RequestFaultsTests
    {
        private readonly ServerFixture _fixture;

        public RequestFaultsTests(ServerFixture fixture)
        {
            _fixture = fixture;
        }

        private Phone Open(string identifier) => new SynergyActionsTests(_fixture).Open(identifier);

        /// <summary>A first remark opens the editor at once; saved, it shows on the card, and Back leaves the card for the list.</summary>
        [Fact]
        public void AFirstRemarkIsWrittenOnTheCard()
        {
            using (var phone = Open("Requests"))
            {
                Tap(phone, "tap: Pump P-200 noisy");
                var editor = Tap(phone, "tap: Remarks");
                Assert.DoesNotContain("Edit Remarks", editor);
                SynergyActionsTests.Type(phone, "editor: (empty)", "Bearing noise at full load");
                Assert.Contains("tap: Remarks | Bearing noise at full load", Tap(phone, "(IconLabelButtonView_btnIcon)"));
                phone.Send("back");
                Assert.Contains("row: Pump P-200 noisy", phone.Screen());
            }
        }

        /// <summary>A file shared into a new claim keeps its name and extension, outlasts a visit to Remarks before Save, and opens from the saved claim (which has no date: the list takes it).</summary>
        [Fact]
        public void ASharedFileOpensFromTheNewClaim()
        {
            var file = Path.Combine(Path.GetTempPath(), "parking-receipt.txt");
            File.WriteAllText(file, "Parking 6.50");
            var console = Console.Out;
            var launched = new StringWriter();
            using (var phone = Open("ExpenseClaim"))
            {
                phone.Send("share " + file);
                Tap(phone, "row: Create an expense claim");
                SynergyActionsTests.Type(phone, "entry: (empty)", "Parking Tulip Foods");
                SynergyActionsTests.Type(phone, "entry: (0)", "6");
                SynergyActionsTests.Type(phone, "date: ", "2026-12-14");
                Tap(phone, "tap: Remarks");
                SynergyActionsTests.Type(phone, "editor: (empty)", "Paid at the gate.");
                Tap(phone, "(IconLabelButtonView_btnIcon)");
                Tap(phone, "tap: Save");
                Tap(phone, "row: Parking Tulip Foods");
                Tap(phone, "Attachments");
                try
                {
                    // The launcher prints the file it opens.
                    Console.SetOut(launched);
                    Tap(phone, "row: parking-receipt");
                }
                finally
                {
                    Console.SetOut(console);
                }
            }
            Assert.Contains("parking-receipt.txt", launched.ToString());
        }

        /// <summary>A new claim takes a currency from the list and shows its account in the list.</summary>
        [Fact]
        public void ANewClaimShowsItsAccountAndCurrency()
        {
            using (var phone = Open("ExpenseClaim"))
            {
                Tap(phone, "tap: (RoundButtonView_btn)");
                SynergyActionsTests.Type(phone, "entry: (empty)", "Ferry to Harwich");
                SynergyActionsTests.Type(phone, "entry: (0)", "40");
                SynergyActionsTests.Type(phone, "date: ", "2026-12-14");
                Tap(phone, "(AmountCell_btnCurrency)");
                Tap(phone, "row: GBP");
                Tap(phone, "tap: Account");
                Tap(phone, "row: Tulip Foods");
                Assert.Contains("row: Ferry to Harwich | Tulip Foods | Approve | 40.00 | GBP", Tap(phone, "tap: Save"));
            }
        }

        /// <summary>A new chat opens its room with the employee popup closed; Back returns to the chats.</summary>
        [Fact]
        public void ANewChatOpensItsRoomWithoutThePopup()
        {
            using (var phone = Open("Chats"))
            {
                Assert.Contains("(DrawerView, popup)", Tap(phone, "tap: (RoundButtonView_btn)"));
                var room = Tap(phone, "row: Emma Mulder");
                Assert.DoesNotContain("popup", room);
                Assert.Contains("label: Chat With Emma Mulder", room);
                phone.Send("back");
                Assert.Contains("Jan de Vries, Emma Mulder", phone.Screen());
            }
        }

        /// <summary>Once approved, the list shows the request's new state, not the approval it waited for.</summary>
        [Fact]
        public void AnApprovedRequestNoLongerSaysApproveInTheList()
        {
            using (var phone = Open("Requests"))
            {
                Tap(phone, "tap: Office network check");
                Tap(phone, "tap: Approve");
                phone.Send("back");
                var list = phone.Screen();
                Assert.Contains("Office network check | Service call | Approved", list);
            }
        }
    }
}
