using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Android.App;
using Android.Content;
using CyveTix.DataSources;
using CyveTix.DataSources.DatabaseModels;
using CyveTix.App.Droid;
using CyveTix.App.Helpers;
using Xunit;

namespace Heads.Droid.Tests
{
    /// <summary>
    /// The tests share one device: the Android stand-in keeps the notifications and the resumed
    /// activity in statics, so the tests run one at a time on a data folder of their own.
    /// </summary>
    [CollectionDefinition("Device")]
    public class DeviceCollection
    {
        [ModuleInitializer]
        internal static void UseOwnDataFolder() =>
            Instrumentation.DataDirectory = Path.Combine(Path.GetTempPath(), "cyvetix-heads-tests-" + Guid.NewGuid().ToString("N"));
    }

    public static class Device
    {
        public static NotificationManager Notifications => (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);

        /// <summary>
        /// The app has run before: its database exists, so request pushes can be checked against it,
        /// and its notification centre keeps what arrives.
        /// </summary>
        public static void InitializeDatabase()
        {
            new SqlDataSource(new CoreSettings(new AndroidSettings()), new AndroidSQLite()).InitializeDatabase().Wait();
            NotificationService.Init(new AndroidSQLite());
        }

        /// <summary>The row that the notification centre keeps for the linked item, if any.</summary>
        public static DbSavedNotification SavedNotification(string linkedId)
        {
            using (var db = new SQLite.SQLiteConnection(Path.Combine(Application.Context.FilesDir.Path, "Synergy.db")))
            {
                return db.Table<DbSavedNotification>().FirstOrDefault(n => n.LinkedId == linkedId);
            }
        }

        /// <summary>Puts an activity in the foreground, as the running app is, until disposed.</summary>
        public static IDisposable InForeground()
        {
            var activity = new Activity();
            Xamarin.Forms.Forms.Init(activity, null);
            Instrumentation.CallActivityOnResume(activity);
            return new Foreground(activity);
        }

        /// <summary>Waits until the condition holds or five seconds have passed.</summary>
        public static bool Eventually(Func<bool> condition)
        {
            for (int i = 0; i < 500 && !condition(); i++)
            {
                Thread.Sleep(10);
            }
            Instrumentation.WaitForIdleSync();
            return condition();
        }

        private sealed class Foreground : IDisposable
        {
            private readonly Activity _activity;

            public Foreground(Activity activity) => _activity = activity;

            public void Dispose() => Instrumentation.CallActivityOnPause(_activity);
        }
    }
}
