using System.IO;
using Device;
using Xunit;
using static Synergy.Jobs.Tests.SynergyJobsTests;

namespace Synergy.Jobs.Tests
{
    /// <summary>
    /// Issue 37: what Jan de Vries adds shows in its list as the server's own rows do: a note with
    /// its type, an account with its type, a request waiting for approval with its pending action.
    /// </summary>
    [Collection("Phone")]
    public class FlowListTests
    {
        private readonly SynergyFixture _fixture;

        public FlowListTests(SynergyFixture fixture)
        {
            _fixture = fixture;
        }

        private Phone Open(string caption)
        {
            var phone = Phone.Start("synergy", _fixture.LoggedIn("jdevries", "harbour1"));
            phone.Log = TextWriter.Null;
            Tap(phone, "menu: open the menu");
            Tap(phone, "row: " + caption);
            return phone;
        }

        [Fact]
        public void ANewNoteIsListedWithItsType()
        {
            using (var phone = Open("Notes"))
            {
                Tap(phone, "tap: (RoundButtonView_btn)");
                Assert.Contains("row: New note | Note", Tap(phone, "tap: Save"));
            }
        }

        [Fact]
        public void ANewAccountIsListedWithItsType()
        {
            using (var phone = Open("Accounts"))
            {
                Tap(phone, "tap: (RoundButtonView_btn)");
                var form = Tap(phone, "row: Competitor");
                phone.Send("type " + (Number(form, "label: Name") + 1) + " Seaport Rivals");
                phone.Send("type " + (Number(form, "label: City") + 1) + " Vlissingen");
                Assert.Contains("row: Seaport Rivals | Competitor | Vlissingen", Tap(phone, "tap: Save"));
            }
        }

        [Fact]
        public void ANewRequestWaitingForApprovalIsListedWithTheApproval()
        {
            using (var phone = Open("Requests"))
            {
                Tap(phone, "tap: (RoundButtonView_btn)");
                var form = Tap(phone, "row: Service call | 8");
                phone.Send("type " + (Number(form, "row: Description | *") + 2) + " Harbour crane check");
                Assert.Contains("row: Harbour crane check | Service call | Approve", Tap(phone, "tap: Save"));
            }
        }
    }
}
