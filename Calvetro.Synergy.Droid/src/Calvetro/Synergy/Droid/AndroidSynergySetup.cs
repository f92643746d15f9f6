/*
 * Provides the app's Android setup: it keeps everything the base AndroidSetup registers, then adds
 * the request, social and chat push handlers and the Android reports helper to the dependency
 * registrator.
 */
using Android.App;
using Android.OS;
using CyveTix.App.Droid;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.Synergy.Android;
using TorveDor.Request.Droid;
using TorveDor.Report.Helpers;
using TorveDor.Report.Droid.Helpers;
using TorveDor.Social.Droid;


namespace Calvetro.Synergy.Droid
{
    public class AndroidSynergySetup : AndroidSetup
    {
        public AndroidSynergySetup(Activity activity, Bundle savedInstanceState) : base(activity, savedInstanceState)
        {
        }

        protected override void RegisterDependencies(IDependencyRegistrator registrator)
        {
            // The base registrations run first, so the four registrations below are added after
            // them rather than in their place.
            base.RegisterDependencies(registrator);

            registrator.Register<IPushHandler, AndroidRequestPushHandler>();
            registrator.Register<IPushHandler, AndroidSocialPushHandler>();
            registrator.Register<IPushHandler, AndroidChatPushHandler>();
            registrator.Register<IReportsHelper, AndroidReportsHelper>();

        }
    }
}
