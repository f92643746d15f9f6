/*
 * Holds one setting: whether chat notifications are on.
 */
namespace CyveTix.Synergy.DataSources
{
    public interface IChatSettingsDataSource
    {
        bool ChatNotificationsEnabled { get; set; }
    }
}
