using System.IO;
using Device;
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

        private Phone Open(string caption)
        {
            var phone = Phone.Start("synergy", _fixture.LoggedIn("mbakker", "harbour2"));
            phone.Log = TextWriter.Null;
            Tap(phone, "menu: open the menu");
            Tap(phone, "row: " + caption);
            return phone;
        }

        [Fact]
        public void InvolvementMyListsOnlyTheAccountsTheUserManages()
        {
            using (var phone = Open("Accounts"))
            {
                phone.Send("type " + Number(Tap(phone, "Involvement | Recently Viewed"), "picker: \"Recently Viewed\"") + " My");
                var mine = Tap(phone, ": Apply");
                Assert.Contains("row: Bright Marine BV", mine);
                Assert.Contains("row: Tulip Foods", mine);
                Assert.DoesNotContain("Dune Logistics", mine);
            }
        }

        [Fact]
        public void TheNewAccountsTypeListNamesEachType()
        {
            using (var phone = Open("Accounts"))
            {
                var types = Tap(phone, "tap: (RoundButtonView_btn)");
                Assert.Contains("row: Competitor", types);
                Assert.DoesNotContain("Payroll Slips", types);
            }
        }

        [Fact]
        public void AProjectCardShowsItsManager()
        {
            using (var phone = Open("Projects"))
            {
                Assert.Contains("tap: Peter Jansen | Service engineer", Tap(phone, "row: Pump replacement Bright Marine | PRJ-001 | 09/01/2026 - | Active"));
            }
        }
    }
}
