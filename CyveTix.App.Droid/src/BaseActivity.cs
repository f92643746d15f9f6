using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels;
using DryIoc;
using Plugin.CurrentActivity;
using Xamarin.Forms.Platform.Android;

namespace CyveTix.App.Droid
{
    /// <summary>
    /// The base of every app's MainActivity: it holds the running application, is reachable from
    /// the Android services through Instance, hands share results to AndroidShare and opens the
    /// open-in screen for files shared into the app.
    /// </summary>
    public class BaseActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Request code of the share chooser started by AndroidShare.
        /// </summary>
        public const int ShareId = 1001;

        public static BaseActivity Instance { get; private set; }

        public CalvetroApplication CurrentApplication { get; set; }

        /// <summary>
        /// Raised with the outcome of the share chooser.
        /// </summary>
        public event System.Action<int, Result, Intent> ShareActivityResult;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Instance = this;
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
        }

        /// <summary>
        /// A running activity keeps the newest intent, so the next CheckOpenIn sees a file shared to
        /// it.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            Intent = intent;
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == ShareId)
            {
                ShareActivityResult?.Invoke(requestCode, resultCode, data);
            }
        }

        /// <summary>
        /// Opens the open-in screen with the files of a view or send intent. The intent is cleared
        /// afterwards, so each shared file is offered once.
        /// </summary>
        public void CheckOpenIn()
        {
            var intent = Intent;
            var uris = new List<Android.Net.Uri>();
            if (intent?.Action == Intent.ActionView && intent.Data != null)
            {
                uris.Add(intent.Data);
            }
            else if (intent?.Action == Intent.ActionSend && intent.GetParcelableExtra(Intent.ExtraStream) is Android.Net.Uri stream)
            {
                uris.Add(stream);
            }
            else if (intent?.Action == Intent.ActionSendMultiple && intent.GetParcelableArrayListExtra(Intent.ExtraStream) is IList<IParcelable> streams)
            {
                uris.AddRange(streams.OfType<Android.Net.Uri>());
            }

            if (uris.Count == 0)
            {
                return;
            }

            Intent = new Intent();
            var attachments = new List<AttachmentData>();
            foreach (var uri in uris)
            {
                using (var input = ContentResolver.OpenInputStream(uri))
                using (var memory = new MemoryStream())
                {
                    input.CopyTo(memory);
                    attachments.Add(new AttachmentData { Attachment = memory.ToArray(), FileName = uri.LastPathSegment });
                }
            }

            IoC.Container.Resolve<INavigationService>().NavigateTo<IOpenInViewModel>(attachments);
        }
    }
}
