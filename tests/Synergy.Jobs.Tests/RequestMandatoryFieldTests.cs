using System.Linq;
using Xunit;
using static Synergy.Jobs.Tests.SynergyJobsTests;

namespace Synergy.Jobs.Tests
{
    /// <summary>Issue 43: the server refuses a request saved with a mandatory field empty, and its form stays open to be filled in.</summary>
    [Collection("Phone")]
    public class RequestMandatoryFieldTests
    {
        private readonly SynergyFixture _fixture;

        public RequestMandatoryFieldTests(SynergyFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void ARequestWithItsDescriptionEmptyIsRefusedAndSavedOnceFilledIn()
        {
            using (var phone = _fixture.Open("jdevries", "harbour1", "Requests"))
            {
                Tap(phone, "tap: (RoundButtonView_btn)");
                var form = Tap(phone, "row: Service call | 8");
                phone.Send("type " + Number(form, "date: (empty)") + " 2026-12-14");
                Assert.Contains("label: The field 'Description' is mandatory.", Tap(phone, "tap: Save"));
                Assert.DoesNotContain(Server.Program.Store.Get("Request").Rows, r => (int?)r["RequestType"] == 8 && r["Description"] == null);

                phone.Send("back");
                phone.Send("type " + (Number(phone.Screen(), "row: Description | *") + 2) + " Quay light check");
                Assert.Contains("row: Quay light check | Service call | Approve", Tap(phone, "tap: Save"));
            }
        }
    }
}
