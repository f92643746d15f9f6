using CyveTix.App.Controls.ViewModels;

namespace TorveDor.Social.DataSources
{
    /// <summary>
    /// Holds the social settings of the user
    /// </summary>
    public interface ISocialSettingsDataSource
    {
        /// <summary>
        /// Gets or sets the filter applied to the timeline
        /// </summary>
        FilterSettings TimelineFilterOption { get; set; }
        /// <summary>
        /// Gets or sets whether social notifications are enabled
        /// </summary>
        bool SocialNotificationsEnabled { get; set; }
    }
}
