using Device;
using Xunit;
using static Apps.Jobs.Tests.Phones;

namespace ObvoDex.Tests
{
    /// <summary>A request made from an opportunity's Requests tab, on a phone of its own.</summary>
    [Collection("IoC")]
    public class OpportunityRequestTests : IClassFixture<CrmPhone>
    {
        private readonly Phone _phone;

        public OpportunityRequestTests(CrmPhone phone)
        {
            _phone = phone.Phone;
        }

        /// <summary>The new request shows the opportunity's account (not the first account) and is listed in the tab.</summary>
        [Fact]
        public void ARequestFromAnOpportunityIsLinkedToIt()
        {
            Tap(_phone, "Solar inverter service");
            Tap(_phone, "Requests");
            Tap(_phone, "(RoundButtonView_btn)");
            var card = Tap(_phone, "Service call | 8");
            Assert.Contains("Account | Polder Energy", card);
            _phone.Send("type " + Number(card, "(empty)") + " Inverter fan check");
            Send(_phone, "type N 2026-12-14", "date:");
            Assert.Contains("Inverter fan check | Service call | Open | Polder Energy", Tap(_phone, "Save"));
        }
    }
}
