/*
 * The modes of the PIN screen: setting up, removing or changing a PIN, and entering it.
 */
namespace CyveTix.App.Helpers
{
    public enum PinScreenMode
    {
        CreatePin,
        RemovePin,
        ChangePin,
        VerifySecurity,
        Enter,
        EnterApp
    }
}
