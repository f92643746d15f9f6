/*
 * Selects among save-only, reject and next-action behaviour for a mandatory screen.
 */
namespace TorveDor.Request.Helpers
{
    public enum MandatoryScreenMode
    {
        OnlySave,
        Reject,
        NextAction
    }
}
