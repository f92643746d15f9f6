using Xunit;
using static Apps.Jobs.Tests.Phones;

namespace Apps.Jobs.Tests
{
    /// <summary>HourEntry's "+": the type chosen in the "Select type" popup opens the new entry's card, with the popup closed.</summary>
    [Collection("Phones")]
    public class NewEntryTypeTests
    {
        private readonly Device.Phone _phone;

        public NewEntryTypeTests(Phones phones)
        {
            _phone = phones.LoggedIn("hourentry");
        }

        [Fact]
        public void AChosenTypeOpensTheNewCardWithoutThePopup()
        {
            Menu(_phone, "Hour Entries");
            Assert.Contains("(DrawerView, popup)", Tap(_phone, "(RoundButtonView_btn)"));
            var card = Tap(_phone, "Service call | 8");
            Assert.DoesNotContain("popup", card);
            Assert.Contains("label: SERVICE CALL", card);
            Tap(_phone, "Cancel");
        }
    }
}
