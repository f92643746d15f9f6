/*
 * Exposes whether chat notifications are enabled on top of the injected ISettings provider, which
 * stores the inverse flag. The getter and setter both negate, so setting enabled to true saves
 * disabled as false.
 */
using CyveTix.DataSources.Interfaces;

namespace CyveTix.Synergy.DataSources
{
    public class ChatSettingsDataSource : IChatSettingsDataSource
    {
        private readonly ISettings _provider;
        private const string ChatNotificationsDisabledKeyName = "ChatNotificationsDisabled";

        public ChatSettingsDataSource(ISettings provider)
        {
            _provider = provider;
        }

        public bool ChatNotificationsEnabled
        {
            get => !_provider.GetBoolValue(ChatNotificationsDisabledKeyName);

            set
            {
                _provider.SetBoolValue(ChatNotificationsDisabledKeyName, !value);
            }
        }
    }
}
