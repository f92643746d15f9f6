/*
 * Runs as an Android service when the Firebase instance-ID token is refreshed and passes the new
 * token to the running application through SetIdentifier.
 */
using Android.App;
using Android.Content;
using Firebase.Iid;
using CyveTix.App.Droid;

namespace ObvoDex.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FirebaseRegistrationService : FirebaseInstanceIdService
    {
        override public void OnTokenRefresh()
        {
            Android.Util.Log.Info("PUSHIT", "OnTokenRefresh");
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            SetRegistrationToken(refreshedToken);
        }

        void SetRegistrationToken(string token)
        {
            // If no activity or application exists yet, nothing is done and the refreshed token is
            // not kept.
            if (BaseActivity.Instance != null)
            {
                var ca = BaseActivity.Instance.CurrentApplication;

				if (ca != null)
					ca.SetIdentifier(token);
            }
        }
    }
}
