/*
 * Extends the Android setup so that, after the base registrations, the app registers two push
 * handlers, request and social, under the same IPushHandler interface.
 */
using Android.App;
using Android.OS;
using TorveDor.Request.Droid;
using TorveDor.Social.Droid;
using CyveTix.App.Droid;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;

namespace Calvetro.SelfService.Droid
{
    public class AndroidSelfServiceSetup : AndroidSetup
    {
        public AndroidSelfServiceSetup(Activity activity, Bundle savedInstanceState) : base(activity, savedInstanceState)
        {
            
        }

        protected override void RegisterDependencies(IDependencyRegistrator registrator)
        {
            // Base registrations run first, so the two handlers below are added after them.
            base.RegisterDependencies(registrator);

            registrator.Register<IPushHandler, AndroidRequestPushHandler>();
            registrator.Register<IPushHandler, AndroidSocialPushHandler>();
        }
    }
}
