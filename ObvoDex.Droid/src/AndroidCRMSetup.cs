/*
 * Extends the shared Android setup with CRM registrations: after the base registrations, it adds
 * two push handlers and the report module's dependencies. MainActivity passes an instance of it to
 * App.
 */
using Android.App;
using Android.OS;
using CyveTix.App.Droid;
using CyveTix.App.Helpers;
using CyveTix.Synergy;
using TorveDor.Account.Droid;
using TorveDor.Document.Droid;
using TorveDor.Report.Droid;
using TorveDor.Social.Droid;
using TorveDor.Request.Droid;
using CyveTix.App.Interfaces;

namespace ObvoDex.Droid
{
    public class AndroidCRMSetup : AndroidSetup
    {
		public AndroidCRMSetup(Activity activity, Bundle savedInstanceState)
            : base(activity, savedInstanceState)
		{
		}

        protected override void RegisterDependencies(IDependencyRegistrator registrator)
		{
            // The base registrations run first, so the additions below come after them.
            base.RegisterDependencies(registrator);
            registrator.Register<IPushHandler, AndroidRequestPushHandler>();
            registrator.Register<IPushHandler, AndroidSocialPushHandler>();
            AndroidReportsSetup.RegisterDependencies(registrator);
		}
    }
}
