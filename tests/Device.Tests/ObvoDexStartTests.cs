/*
 * Checks that the obvodex app's welcome screen leads on to the login choice.
 */
using Xunit;

namespace Device.Tests
{
    [Collection("Phone")]
    public class ObvoDexStartTests
    {
        [Fact]
        public void StartsFromItsHeadOnTheWelcomeScreen_LoginMovesOn() => FirstRun.WelcomeLeadsToTheLoginChoice("obvodex");
    }
}
