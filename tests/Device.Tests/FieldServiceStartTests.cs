/*
 * Checks that the field-service app's welcome screen leads on to the login choice.
 */
using Xunit;

namespace Device.Tests
{
    [Collection("Phone")]
    public class FieldServiceStartTests
    {
        [Fact]
        public void StartsFromItsHeadOnTheWelcomeScreen_LoginMovesOn() => FirstRun.WelcomeLeadsToTheLoginChoice("fieldservice");
    }
}
