using Xunit;
using static Apps.Jobs.Tests.Phones;

namespace Apps.Jobs.Tests
{
    /// <summary>Expenses: its one menu item, the list of claims, and a claim's card.</summary>
    [Collection("Phones")]
    public class ExpensesJobsTests
    {
        private readonly Device.Phone _phone;

        public ExpensesJobsTests(Phones phones)
        {
            _phone = phones.LoggedIn("expenses");
        }

        [Fact]
        public void TheExpenseClaimsListTheClaimsAndOneOpensOnItsCard()
        {
            var list = Menu(_phone, "Expense Claim");
            Assert.Contains("Lunch with client | Tulip Foods | Rejected | 210.00 | EUR", list);
            Assert.Contains("Hotel Düsseldorf | Kestrel Systems GmbH | Approved", list);

            var card = Tap(_phone, "Lunch with client");
            Assert.Contains("label: 210.00", card);
            Assert.Contains("label: EUR", card);
        }

        /// <summary>A claim's account opens on its card, whose tiles read their captions and open their pages.</summary>
        [Fact]
        public void AClaimsAccountCardShowsItsTilesAndOneOpensItsPage()
        {
            Menu(_phone, "Expense Claim");
            Tap(_phone, "Lunch with client");
            var card = Tap(_phone, "Account | Tulip Foods");
            Assert.Contains("row: Info", card);
            Assert.Contains("row: Contacts", card);
            Assert.Contains("row: Social", card);

            Assert.Contains("label: TULIP FOODS", Tap(_phone, "Info"));
        }

        /// <summary>
        /// A claim is edited on the expense card (not the general request card, which this app
        /// lacks), with its amount and the amount's currency, and its saved currency in the form.
        /// </summary>
        [Fact]
        public void EditingAClaimChangesItsAmountInItsCurrency()
        {
            Menu(_phone, "Expense Claim");
            Tap(_phone, "Hotel Düsseldorf");
            var edit = Tap(_phone, "Edit");
            Assert.Contains("tap: Amount | * | EUR", edit);
            Assert.Contains("row: Currency | EUR", edit);

            _phone.Send("type " + Number(edit, "\"129\"") + " 135");
            var card = Tap(_phone, "Save");
            Assert.Contains("label: 135.00", card);
            Assert.Contains("label: EUR", card);
        }
    }
}
