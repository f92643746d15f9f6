/*
 * Builds tel:, mailto: and web addresses and hands them to the Xamarin.Essentials launcher or
 * browser.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace CyveTix.App.Helpers
{
    /// <summary>
    /// Hands phone calls, e-mails and web pages to the device's own apps.
    /// </summary>
    public static class Messaging
    {
        /// <summary>
        /// Both flags are constant true; no device check is made.
        /// </summary>
        public static bool CanMakePhonecall => true;

        public static bool CanSendEmail => true;

        public static void DoPhoneCall(string number)
        {
            if (!string.IsNullOrWhiteSpace(number))
            {
                // Blank numbers are ignored; the launch is not awaited, so a failure to open never
                // reaches the caller.
                Launcher.OpenAsync(new Uri("tel:" + Uri.EscapeDataString(number.Trim())));
            }
        }

        public static void SendEmail(string to, string subject, string body)
        {
            // A null subject or body becomes empty; both are escaped so that spaces and ampersands
            // survive as query values.
            var uri = "mailto:" + to + "?subject=" + Uri.EscapeDataString(subject ?? string.Empty) + "&body=" + Uri.EscapeDataString(body ?? string.Empty);
            Launcher.OpenAsync(new Uri(uri));
        }

        public static Task OpenWebsiteAsync(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return Task.CompletedTask;
            }

            return Browser.OpenAsync(url.Contains("://") ? url : "http://" + url);
        }
    }
}
