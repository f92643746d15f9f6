/*
 * Checks that the expenses app's welcome screen leads on to the login choice.
 */
using Xunit;

namespace Device.Tests
{
    [Collection("Phone")]
    public class ExpensesStartTests
    {
        [Fact]
        public void StartsFromItsHeadOnTheWelcomeScreen_LoginMovesOn() => FirstRun.WelcomeLeadsToTheLoginChoice("expenses");
    }
}
