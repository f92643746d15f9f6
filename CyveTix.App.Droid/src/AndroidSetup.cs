/*
 * Supplies the Android side of the platform setup: the app version and the registration of
 * platform service implementations. Most services are singletons. IShare and IMediaHandler are
 * left without reuse, so every resolve creates a new instance. The status bar renderer is
 * registered with Xamarin.Forms' DependencyService instead of the registrator, so it has to be
 * fetched from there.
 */
using Android.App;
using Android.OS;
using CyveTix.App.Droid.ControlRenderers;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.DataSources.Interfaces;
using DryIoc;
using Xamarin.Forms;

namespace CyveTix.App.Droid
{
    /// <summary>
    /// The base of every app's Android setup: registers the Android implementations of the platform
    /// services that the shared code resolves.
    /// </summary>
    public abstract class AndroidSetup : PlatformSetup
    {
        protected AndroidSetup()
        {
        }

        protected AndroidSetup(Activity activity, Bundle savedInstanceState)
        {
        }

        /// <summary>
        /// The version name of the installed package.
        /// </summary>
        protected override string GetAppVersion()
        {
            var context = Android.App.Application.Context;
            // Flags of 0 ask for no extra package details; only VersionName is read.
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }

        protected override void RegisterDependencies(IDependencyRegistrator registrator)
        {
            // Reuse.Singleton is DryIoc's lifetime, so the whole app shares one settings object.
            registrator.Register<ISettings, AndroidSettings>(Reuse.Singleton);
            registrator.Register<ISQLite, AndroidSQLite>(Reuse.Singleton);
            registrator.Register<ILocale, AndroidLocale>(Reuse.Singleton);
            registrator.Register<IPushNotificationManager, AndroidPushNotificationManager>(Reuse.Singleton);
            registrator.Register<IShare, AndroidShare>();
            registrator.Register<IEnvironment, Environment_Android>(Reuse.Singleton);
            registrator.Register<IWebViewEditorSource, AndroidWebViewEditorSource>(Reuse.Singleton);
            registrator.Register<IRestHttpClient, NetRestHttpClient>(Reuse.Singleton);
            registrator.Register<IWebHttpClient, NetWebHttpClient>(Reuse.Singleton);
            registrator.Register<IConnectionHelper, AndroidConnectionHelper>(Reuse.Singleton);
            registrator.Register<ISecurityHandler, AndroidSecurityHandler>(Reuse.Singleton);
            // Registered without reuse, so each consumer gets its own cancellation source and its
            // own event subscribers.
            registrator.Register<IMediaHandler, AndroidMediaHandler>();
            registrator.Register<IMailClientHandler, AndroidMailClientHandler>(Reuse.Singleton);
            registrator.Register<IMapsHandler, AndroidMapsHandler>(Reuse.Singleton);
            // A second implementation under the same IMapsHandler service, registered straight
            // after AndroidMapsHandler.
            registrator.Register<IMapsHandler, GoogleMapsHandler>(Reuse.Singleton);

            // The status bar is asked for through Xamarin.Forms' DependencyService.
            DependencyService.Register<IStatusBar, StatusbarRenderer>();
        }
    }
}
