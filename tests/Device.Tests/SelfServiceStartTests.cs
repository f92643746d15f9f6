/*
 * Checks that the self-service app's welcome screen leads on to the login choice.
 */
using Xunit;

namespace Device.Tests
{
    [Collection("Phone")]
    public class SelfServiceStartTests
    {
        [Fact]
        public void StartsFromItsHeadOnTheWelcomeScreen_LoginMovesOn() => FirstRun.WelcomeLeadsToTheLoginChoice("selfservice");
    }
}
