/*
 * Removes every hub registration for a device push handle, building a listen-access connection
 * from the app's hub path and access key and running the removal on a background task. Exceptions
 * raised while setting this up are swallowed.
 */
using Java.Net;
using WindowsAzure.Messaging;

namespace CyveTix.Synergy.Android
{
    public class AndroidPushUnregistrator : CyveTix.App.Interfaces.IPushUnregistrator
    {
        readonly CyveTix.App.Interfaces.ICoreApplicationInfo _applicationInfo;

        public AndroidPushUnregistrator(CyveTix.App.Interfaces.ICoreApplicationInfo applicationInfo)
        {
            _applicationInfo = applicationInfo;
        }

        public void Unregister(object pushIdentifier)
        {
            // A handle that is null, empty or only whitespace does nothing.
            if (pushIdentifier != null && !string.IsNullOrEmpty(pushIdentifier.ToString()))
            {
                string psnHandle = System.Convert.ToString(pushIdentifier);

                if (string.IsNullOrWhiteSpace(psnHandle) == false)
                {
                    try
                    {
                        var cs = ConnectionString.CreateUsingSharedAccessKeyWithListenAccess(new URI("sb://pushhub-ns.example/"), _applicationInfo.PushHubAccessKey);
                        var hub = new NotificationHub(_applicationInfo.PushHubPath, cs, global::Android.App.Application.Context);

                        // Unregister returns without waiting for the task; the catch covers only
                        // building the connection and the hub.
                        System.Threading.Tasks.Task.Run(() =>
                        {
                            hub.UnregisterAll(psnHandle);
                        });
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
        }
    }
}
