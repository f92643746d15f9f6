using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.DataSources.Interfaces;
using DryIoc;
using Xunit;

namespace CyveTix.App.Droid.Tests
{
    /// <summary>
    /// The default apps: an address to navigate to opens the chosen maps app, an e-mail address the
    /// mail app, each by an intent; the maps app chosen stays chosen on the next start.
    /// </summary>
    [Collection("Device")]
    public class DefaultAppsTests
    {
        /// <summary>The handlers as the Android setup registers them, in a new container (a start).</summary>
        private static void Start()
        {
            var container = new Container();
            container.Register(typeof(ISettings), typeof(AndroidSettings), Reuse.Singleton);
            container.Register(typeof(IMailClientHandler), typeof(AndroidMailClientHandler), Reuse.Singleton);
            container.Register(typeof(IMapsHandler), typeof(AndroidMapsHandler), Reuse.Singleton);
            container.Register(typeof(IMapsHandler), typeof(GoogleMapsHandler), Reuse.Singleton);
            IoC.Container = container;
        }

        [Fact]
        public void NavigateAndMailOpenTheChosenApps()
        {
            var started = new List<Intent>();
            Action<Context, Intent, int> onStart = (caller, intent, requestCode) => started.Add(intent);
            Instrumentation.ActivityStartRequested += onStart;
            try
            {
                Start();
                Assert.Equal(new[] { "Maps", "Google Maps" }, Utilities.GetDefinedMapsClients().Where(m => m.CanNavigate).Select(m => m.Caption));
                Utilities.NavigateToAddress("Havenweg 12, Rotterdam");
                Utilities.GetSelectedMailClient().SendEmail("info@bright.example");

                // As the settings' maps drawer chooses: every client cleared, then the one tapped.
                var clients = Utilities.GetDefinedMapsClients();
                clients.ForEach(m => m.IsCurrentDefault = false);
                clients.Single(m => m.Caption == "Google Maps").IsCurrentDefault = true;
                Start();
                Utilities.NavigateToAddress("Havenweg 12, Rotterdam");

                Assert.Equal(new[]
                {
                    "android.intent.action.VIEW geo:0,0?q=Havenweg%2012%2C%20Rotterdam",
                    "android.intent.action.SENDTO mailto:info@bright.example",
                    "android.intent.action.VIEW google.navigation:q=Havenweg%2012%2C%20Rotterdam",
                }, started.Select(intent => intent.Action + " " + intent.Data));
            }
            finally
            {
                Instrumentation.ActivityStartRequested -= onStart;
            }
        }
    }
}
