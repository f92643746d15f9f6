/*
 * Checks that the hour-entry app's welcome screen leads on to the login choice.
 */
using Xunit;

namespace Device.Tests
{
    [Collection("Phone")]
    public class HourEntryStartTests
    {
        [Fact]
        public void StartsFromItsHeadOnTheWelcomeScreen_LoginMovesOn() => FirstRun.WelcomeLeadsToTheLoginChoice("hourentry");
    }
}
