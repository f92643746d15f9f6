/*
 * How a scan is triggered: HARD or SOFT.
 */
namespace CyveTix.App.Scanner
{
    public enum TriggerType
    {
        HARD,

        SOFT
    }
}
