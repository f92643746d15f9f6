/*
 * Sends e-mail through whichever Android app answers a mailto: address. The handler records
 * whether it is the user's chosen default by storing its own type name under a fixed settings key.
 */
using Android.Content;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.DataSources.Interfaces;

namespace CyveTix.App.Droid
{
    /// <summary>
    /// Sending e-mail with the phone's mail app: a mailto: address handed to Android. Whether the
    /// user chose it as the default is kept in the app's settings.
    /// </summary>
    public class AndroidMailClientHandler : IMailClientHandler
    {
        private const string SelectedKey = "SelectedMailClient";

        private readonly ISettings _settings;

        public AndroidMailClientHandler(ISettings settings)
        {
            _settings = settings;
        }

        public string Caption => Translator.Translate("39343", "Email");

        public string IconLocation => CoreIcons.Mail;

        public bool IsCurrentDefault
        {
            // Compares against the runtime type name, so a subclass counts as the default only
            // when its own name is stored.
            get => _settings.GetStringValue(SelectedKey) == GetType().Name;
            set
            {
                // True stores this type's name. False clears the key only when this handler is the
                // stored one, so unsetting it never erases another handler's choice.
                if (value || IsCurrentDefault) _settings.SetStringValue(SelectedKey, value ? GetType().Name : null);
            }
        }

        public bool IsDefault => true;

        /// <summary>
        /// Builds a mailto: intent with no address and asks the package manager for an activity to
        /// handle it. Null means no mail app is installed.
        /// </summary>
        public bool CanSendEmail => CreateIntent(string.Empty).ResolveActivity(Android.App.Application.Context.PackageManager) != null;

        public void SendEmail(string address)
        {
            Android.App.Application.Context.StartActivity(CreateIntent(address));
        }

        private static Intent CreateIntent(string address)
        {
            var intent = new Intent(Intent.ActionSendto, Android.Net.Uri.Parse("mailto:" + address));
            // Android requires NewTask to start an activity from the application context rather
            // than from an activity.
            intent.SetFlags(ActivityFlags.NewTask);
            return intent;
        }
    }
}
