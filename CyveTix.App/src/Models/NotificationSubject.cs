/*
 * Toggles one push notification type from the settings list. Each tap flips the enabled flag and
 * passes it to the push handler. It also updates the On/Off sub label and records an analytics
 * event. Then it registers or unregisters the device, using the push hub path and access key from
 * the application info. PushHandler must be set before the first tap.
 */
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.Helpers;

namespace CyveTix.App.Models
{
    /// <summary>
    /// A notification type in the settings (one push handler): tapping it switches its
    /// notifications on or off and registers or unregisters the device for it.
    /// </summary>
    public class NotificationSubject : Controls.BaseUserControl
    {
        private readonly CalvetroApplication _application;
        private readonly ICoreApplicationInfo _applicationInfo;

        public NotificationSubject(CalvetroApplication application, ICoreApplicationInfo applicationInfo)
        {
            _application = application;
            _applicationInfo = applicationInfo;
        }

        public IPushHandler PushHandler { get; set; }

        public bool PushEnabled { get; set; }

        public string SubLabel { get; set; }

        public bool ShowToggle { get; set; }

        public bool ShowSubLabel { get; set; }

        /// <summary>
        /// The chevron shows exactly when the toggle does not.
        /// </summary>
        public bool ShowChevron => !ShowToggle;

        public async void HandleTap()
        {
            // The flag is flipped first, so every later step, including the choice between
            // registering and unregistering, acts on the new state.
            PushEnabled = !PushEnabled;
            PushHandler.EnableNotifications(PushEnabled);
            SubLabel = PushEnabled ? Translator.Translate("8877", "On") : Translator.Translate("1525", "Off");
            AnalyticsCore.SendEvent("Settings", PushEnabled ? "NotificationsEnabled" : "NotificationsDisabled", PushHandler.NotificationsTitle);

            if (PushEnabled)
            {
                await PushHandler.Registration(_application.PushIdentifier, _applicationInfo.PushHubPath, _applicationInfo.PushHubAccessKey);
            }
            else
            {
                PushHandler.Unregister(_applicationInfo.PushHubPath, _applicationInfo.PushHubAccessKey);
            }
        }
    }
}
