/*
 * Exposes AnalyticsCore under the app namespace with a parameterless constructor.
 */
using CyveTix.Helpers;

namespace CyveTix.App.Helpers
{
    /// <summary>
    /// Analytics helper
    /// </summary>
    public class Analytics : AnalyticsCore
    {
        public Analytics()
        {

        }
    }
}
