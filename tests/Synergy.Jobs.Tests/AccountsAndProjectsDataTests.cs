/*
 * Checks what one manager user sees of the server's accounts and projects. Each test opens a fresh
 * phone on that user's cached, logged-in folder through the shared fixture, then taps by element
 * text with Tap and Number. The last test saves through the app and then reads the saved row
 * straight from the server's store, so it checks the stored fields rather than what the screen
 * shows.
 */
using System.Linq;
using Xunit;
using static Synergy.Jobs.Tests.SynergyJobsTests;

namespace Synergy.Jobs.Tests
{
    /// <summary>
    /// What Maria Bakker, who manages three accounts, sees of the server's accounts and projects:
    /// her own accounts, a project's manager, and the account types for a new account.
    /// </summary>
    [Collection("Phone")]
    public class AccountsAndProjectsDataTests
    {
        private readonly SynergyFixture _fixture;

        public AccountsAndProjectsDataTests(SynergyFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void InvolvementMyListsOnlyTheAccountsTheUserManages()
        {
            using (var phone = _fixture.Open("mbakker", "harbour2", "Accounts"))
            {
                // Number finds the involvement picker on the screen that the tap returned, and the
                // text typed after its number sets the value to My.
                phone.Send("type " + Number(Tap(phone, "Involvement | Recently Viewed"), "picker: \"Recently Viewed\"") + " My");
                var mine = Tap(phone, ": Apply");
                Assert.Contains("row: Bright Marine BV", mine);
                Assert.Contains("row: Tulip Foods", mine);
                // An account the user does not manage must be absent from the My list.
                Assert.DoesNotContain("Dune Logistics", mine);
            }
        }

        [Fact]
        public void TheNewAccountsTypeListNamesEachType()
        {
            using (var phone = _fixture.Open("mbakker", "harbour2", "Accounts"))
            {
                // The round button opens the list of account types offered for a new account.
                var types = Tap(phone, "tap: (RoundButtonView_btn)");
                Assert.Contains("row: Competitor", types);
                // An entry from another list must not appear among the account types.
                Assert.DoesNotContain("Payroll Slips", types);
            }
        }

        [Fact]
        public void AProjectCardShowsItsManager()
        {
            using (var phone = _fixture.Open("mbakker", "harbour2", "Projects"))
            {
                Assert.Contains("tap: Peter Jansen | Service engineer", Tap(phone, "row: Pump replacement Bright Marine | PRJ-001 | 09/01/2026 - | Active"));
            }
        }

        /// <summary>Another country on an account's edit screen clears the state picked for the old one, so none is saved.</summary>
        [Fact]
        public void AnotherCountryClearsTheAccountsState()
        {
            using (var phone = _fixture.Open("mbakker", "harbour2", "Accounts"))
            {
                Tap(phone, "row: Kestrel Systems GmbH | Supplier | Düsseldorf");
                // Taps the element right after the State label, which opens the list of states.
                phone.Send("tap " + (Number(Tap(phone, "tap: Edit"), "label: State") + 1));
                Tap(phone, "row: Nordrhein-Westfalen | NW");
                // Tap picks the first value button on the screen; here it opens the list the new
                // country is chosen from.
                Tap(phone, "(EditableFieldView_btnValue)");
                Tap(phone, "row: Belgium | BE");
                Tap(phone, "tap: Save");
                // Single throws unless exactly one stored account has this name.
                var account = Server.Program.Store.Get("Account").Rows.Single(r => (string)r["AccountName"] == "Kestrel Systems GmbH");
                Assert.Equal("BE", (string)account["MailingCountry"]);
                // The state picked before the country change must not reach the store.
                Assert.Null((string)account["MailingState"]);
            }
        }
    }
}
