/*
 * Sends email on Android by building an ActionSendMultiple intent and starting it from the current
 * activity. ComposeAsync first resolves an intent for a fixed test message to check that some app
 * can handle it, and throws FeatureNotSupportedException if none can. CreateIntent copies the
 * body, subject and recipients into extras. Each non-null attachment goes through FileWriter,
 * which saves the bytes under the Media folder and returns a FileProvider URI that is attached as
 * a stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Calvetro.FieldService.Helpers;

[assembly: Xamarin.Forms.Dependency(typeof(Calvetro.FieldService.Droid.Helpers.EmailExtendedDroid))]
namespace Calvetro.FieldService.Droid.Helpers
{
    public class EmailExtendedDroid : EmailExtended , IEmailExtended
    {
        private static readonly EmailMessageExtended testEmail = new EmailMessageExtended("Testing Xamarin.Essentials", "This is a test email.", new string[] { "Xamarin.Essentials@example.org" });

        /// <summary>
        /// Resolving against the package manager finds out whether any installed activity accepts a
        /// send-multiple intent with these extras.
        /// </summary>
        internal bool IsComposeSupported => CreateIntent(testEmail).ResolveActivity(global::Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.PackageManager) != null;

        public override bool SupportsBodyFormat(EmailBodyFormat format) => true;

        public override Task ComposeAsync(EmailMessageExtended message)
        {
            if (!IsComposeSupported)
                throw new Xamarin.Essentials.FeatureNotSupportedException();

            // AddFlags keeps any GrantReadUriPermission set in CreateIntent alongside
            // ClearTop and NewTask.
            var intent = CreateIntent(message).AddFlags(ActivityFlags.ClearTop).AddFlags(ActivityFlags.NewTask);
            global::Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.StartActivity(intent);

            // Returns once the activity has started, without waiting for the mail to be sent.
            return Task.FromResult(true);
        }

        private Intent CreateIntent(EmailMessageExtended message)
        {
            var intent = new Intent(Intent.ActionSendMultiple);
            intent.SetType("text/plain");

            if (!string.IsNullOrEmpty(message?.Body))
            {
                if (message?.BodyFormat == EmailBodyFormat.Html)
                {
                    global::Android.Text.ISpanned result;
                    // HTML formatting
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
                    {
                        // FromHtml parses the markup into styled text, and ToString keeps only the
                        // characters. For example, "<b>Hi</b>" becomes "Hi", even though the type
                        // is set to text/html.
                        result = global::Android.Text.Html.FromHtml(message.Body, global::Android.Text.FromHtmlOptions.ModeLegacy);
                    }
                    else
                    {
#pragma warning disable CS0618 // Type or member is obsolete
                        result = global::Android.Text.Html.FromHtml(message.Body);
#pragma warning restore CS0618 // Type or member is obsolete
                    }

                    intent.SetType("text/html");
                    intent.PutExtra(Intent.ExtraText, result.ToString());
                }
                else
                    intent.PutExtra(Intent.ExtraText, message.Body);
            }

            if (!string.IsNullOrEmpty(message?.Subject))
                intent.PutExtra(Intent.ExtraSubject, message.Subject);

            if (message.To?.Count > 0)
                intent.PutExtra(Intent.ExtraEmail, message.To.ToArray());

            if (message.Cc?.Count > 0)
                intent.PutExtra(Intent.ExtraCc, message.Cc.ToArray());

            if (message.Bcc?.Count > 0)
                intent.PutExtra(Intent.ExtraBcc, message.Bcc.ToArray());

            if (message?.Attachments.Count > 0)
            {
                // Lets the receiving app read the content URIs passed in ExtraStream.
                intent.SetFlags(ActivityFlags.GrantReadUriPermission);
                var filesList = new List<global::Android.OS.IParcelable>();
                var values = message?.Attachments;
                foreach (var value in values)
                {
                    if(value!=null)
                    {
                        var fileUri = FileWriter(value.Data, value.FileName);
                        filesList.Add(fileUri);
                    }
                }
                
                // Send-multiple intents expect their files as a parcelable list, even when there
                // is only one attachment.
                intent.PutParcelableArrayListExtra(Intent.ExtraStream, filesList);
            }

            return intent;
        }

        public global::Android.Net.Uri FileWriter(byte[] data, string fileName)
        {
            // Files go to a Media subfolder of the personal folder. A file with the same name is
            // overwritten.
            var path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "Media");

            var file = new Java.IO.File(path, fileName);

            var context = Application.Context;
            // The authority is the package name plus ".fileprovider". It must match a provider
            // declared by the app. The URI is only computed here and the file is written below.
            var fileUri = AndroidX.Core.Content.FileProvider.GetUriForFile(context, context.PackageName + ".fileprovider", file);

            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception)
                {
                }
            }

            try { File.WriteAllBytes(file.Path, data); }
            catch (Exception)
            {
                throw;
            }

            return fileUri;
        }
    }
}
