/*
 * Checks the Android e-mail composer by capturing the activity intents it starts instead of
 * opening a mail app. Each test hooks Instrumentation.ActivityStartRequested to collect intents
 * and sets a plain Activity as the current activity for the composer to start from. It then
 * composes one message with a small signature attachment. The hook is removed in finally, so later
 * tests in the Device collection are not recorded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Calvetro.FieldService.Droid.Helpers;
using Calvetro.FieldService.Helpers;
using Plugin.CurrentActivity;
using Xunit;

namespace Heads.Droid.Tests
{
    /// <summary>
    /// Field Service mails a service order from the conflict list through 027's EmailExtendedDroid:
    /// an HTML body goes as text/html, the signature as a file the mail app may read.
    /// </summary>
    [Collection("Device")]
    public class FieldServiceEmailTests
    {
        [Fact]
        public async System.Threading.Tasks.Task HtmlMailWithSignatureStartsASendIntentWithTheFileAttached()
        {
            var started = new List<Intent>();
            Action<Context, Intent, int> onStart = (caller, intent, requestCode) => started.Add(intent);
            Instrumentation.ActivityStartRequested += onStart;
            CrossCurrentActivity.Current.Activity = new Activity();
            try
            {
                var email = new EmailExtendedDroid();
                var message = new EmailMessageExtended("Service order 42", "<p>Boiler <b>replaced</b></p>", "planner@example.org") { BodyFormat = EmailBodyFormat.Html };
                message.Attachments.Add(new MailAttachment { FileName = "signature.jpg", Data = new byte[] { 7, 8 }, MimeType = "image/jpg" });

                await email.ComposeAsync(message);

                var sent = Assert.Single(started);
                // ActionSendMultiple is used even for a single attachment, carrying the files as a
                // list in ExtraStream.
                Assert.Equal(Intent.ActionSendMultiple, sent.Action);
                // The type follows the HTML body format, but the text extra holds the body with
                // its markup removed.
                Assert.Equal("text/html", sent.Type);
                Assert.Equal("Boiler replaced", sent.GetStringExtra(Intent.ExtraText));
                Assert.Equal("Service order 42", sent.GetStringExtra(Intent.ExtraSubject));
                var file = (Android.Net.Uri)Assert.Single(sent.GetParcelableArrayListExtra(Intent.ExtraStream));
                // The attachment is written to a file and shared through the app's file provider,
                // whose authority is the package name plus .fileprovider. The file behind it holds
                // exactly the attached bytes.
                Assert.StartsWith("content://" + Application.Context.PackageName + ".fileprovider/", file.ToString());
                Assert.Equal(new byte[] { 7, 8 }, File.ReadAllBytes(file.Path));
            }
            finally
            {
                Instrumentation.ActivityStartRequested -= onStart;
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task TheMailAppMayReadTheAttachedSignature()
        {
            var started = new List<Intent>();
            Action<Context, Intent, int> onStart = (caller, intent, requestCode) => started.Add(intent);
            Instrumentation.ActivityStartRequested += onStart;
            CrossCurrentActivity.Current.Activity = new Activity();
            try
            {
                // A plain-text body; only the permission flag is checked here.
                var message = new EmailMessageExtended("Service order 42", "Boiler replaced", "planner@example.org");
                message.Attachments.Add(new MailAttachment { FileName = "signature.jpg", Data = new byte[] { 7, 8 }, MimeType = "image/jpg" });

                await new EmailExtendedDroid().ComposeAsync(message);

                // Without this flag, the mail app could not open the content URI of the signature.
                Assert.True(Assert.Single(started).Flags.HasFlag(ActivityFlags.GrantReadUriPermission));
            }
            finally
            {
                Instrumentation.ActivityStartRequested -= onStart;
            }
        }
    }
}
