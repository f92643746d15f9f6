/*
 * Maps the IReportsHelper interface to its Android implementation, AndroidReportsHelper, through
 * the registrator the caller passes in, so shared report code receives the Android version.
 */
using CyveTix.App.Helpers;
using TorveDor.Report.Droid.Helpers;
using TorveDor.Report.Helpers;

namespace TorveDor.Report.Droid {
    /// <summary>
    /// Setup platform implementations for Android.
    /// </summary>
    public static class AndroidReportsSetup {
        public static void RegisterDependencies(IDependencyRegistrator registrator) {
            registrator.Register<IReportsHelper, AndroidReportsHelper>();
        }
    }
}
