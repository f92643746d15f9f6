using System.Linq;
using Xunit;
using static Synergy.Jobs.Tests.SynergyJobsTests;

namespace Synergy.Jobs.Tests
{
    /// <summary>
    /// What Jan de Vries adds shows in its list as the server's own rows do: a note with
    /// its typed text and its type, an account with its type, a request waiting for approval with its pending action
    /// (once its mandatory fields are filled in).
    /// </summary>
    [Collection("Phone")]
    public class FlowListTests
    {
        private readonly SynergyFixture _fixture;

        public FlowListTests(SynergyFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>A new note saves the typed text, its subject is the text's first line, and its row shows its type.</summary>
        [Fact]
        public void ANewNotesTypedTextIsSavedUnderItsFirstLineWithItsType()
        {
            using (var phone = _fixture.Open("jdevries", "harbour1", "Notes"))
            {
                phone.Send("type " + Number(Tap(phone, "tap: (RoundButtonView_btn)"), "editor: (empty)") + " Pump check at Tulip Foods\nSeals ordered");
                Assert.Contains("row: Pump check at Tulip Foods | Note", Tap(phone, "tap: Save"));
                var note = Server.Program.Store.Get("Document").Rows.Single(r => (string)r["Subject"] == "Pump check at Tulip Foods");
                Assert.Equal("<p>Pump check at Tulip Foods</p><p>Seals ordered</p>", (string)note["Body"]);
            }
        }

        [Fact]
        public void ANewAccountIsListedWithItsType()
        {
            using (var phone = _fixture.Open("jdevries", "harbour1", "Accounts"))
            {
                Tap(phone, "tap: (RoundButtonView_btn)");
                var form = Tap(phone, "row: Competitor");
                phone.Send("type " + (Number(form, "label: Name") + 1) + " Seaport Rivals");
                phone.Send("type " + (Number(form, "label: City") + 1) + " Vlissingen");
                Assert.Contains("row: Seaport Rivals | Competitor | Vlissingen", Tap(phone, "tap: Save"));
            }
        }

        /// <summary>Saved with its mandatory Description empty, the request is refused and its form stays open to be filled in.</summary>
        [Fact]
        public void ANewRequestIsRefusedWithItsDescriptionEmptyAndListedWithTheApprovalOnceFilledIn()
        {
            using (var phone = _fixture.Open("jdevries", "harbour1", "Requests"))
            {
                Tap(phone, "tap: (RoundButtonView_btn)");
                var form = Tap(phone, "row: Service call | 8");
                phone.Send("type " + Number(form, "date: (empty)") + " 2026-12-14");
                Assert.Contains("label: The field 'Description' is mandatory.", Tap(phone, "tap: Save"));
                Assert.DoesNotContain(Server.Program.Store.Get("Request").Rows, r => (int?)r["RequestType"] == 8 && r["Description"] == null);

                phone.Send("back");
                phone.Send("type " + (Number(phone.Screen(), "row: Description | *") + 2) + " Harbour crane check");
                Assert.Contains("row: Harbour crane check | Service call | Approve", Tap(phone, "tap: Save"));
            }
        }

        /// <summary>Hours typed with a third decimal are refused and cleared, so the request is saved without them.</summary>
        [Fact]
        public void HoursRefusedForAThirdDecimalAreNotSavedWithTheRequest()
        {
            using (var phone = _fixture.Open("jdevries", "harbour1", "Requests"))
            {
                Tap(phone, "tap: (RoundButtonView_btn)");
                var form = Tap(phone, "row: Hour planning | 4");
                phone.Send("type " + (Number(form, "row: Description | *") + 2) + " Crane planning");
                phone.Send("type " + Number(form, "date: (empty)") + " 2026-12-14");
                phone.Send("type " + (Number(form, "row: Hours") + 2) + " 2.555");
                Assert.Contains("row: Crane planning | Hour planning", Tap(phone, "tap: Save"));
                Assert.Null((double?)Server.Program.Store.Get("Request").Rows.Single(r => (string)r["Description"] == "Crane planning")["DurationInHour"]);
            }
        }
    }
}
