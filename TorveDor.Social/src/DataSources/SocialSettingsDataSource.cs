/*
 * Persists two social preferences through an injected ISettings provider: the timeline filter as a
 * stored object and the notifications switch as a boolean. Nothing is cached; each get and set
 * goes straight to the provider under a fixed key.
 */
using CyveTix.App.Controls.ViewModels;
using CyveTix.DataSources.Interfaces;

namespace TorveDor.Social.DataSources
{
    public class SocialSettingsDataSource : ISocialSettingsDataSource
    {
        #region Embeded members

        private readonly ISettings _provider;

        #endregion

        #region ctor

        public SocialSettingsDataSource(ISettings provider)
        {
            _provider = provider;
        }
        #endregion

        #region Public properties

        public FilterSettings TimelineFilterOption
        {
            get { return _provider.GetObject<FilterSettings>(TimelineFilterPreferenceSettingName); }
            set { _provider.SetObject(TimelineFilterPreferenceSettingName, value); }
        }

        public bool SocialNotificationsEnabled
        {
            // Stored inverted as a "disabled" flag: setting Enabled to false writes true under the
            // key, and the getter negates it back.
            get { return !_provider.GetBoolValue(SocialNotificationsDisabledKeyName); }
            set { _provider.SetBoolValue(SocialNotificationsDisabledKeyName, !value); }
        }

        #endregion
        #region const
        /// <summary>
        /// These strings are the storage keys; renaming one leaves values saved under the old key
        /// unread.
        /// </summary>
        private const string TimelineFilterPreferenceSettingName = "TimelineFilterPreferenceSetting";
        private const string SocialNotificationsDisabledKeyName = "SocialNotificationsDisabled";
        #endregion
    }
}
