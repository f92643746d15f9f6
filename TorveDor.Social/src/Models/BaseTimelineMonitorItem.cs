namespace TorveDor.Social.Models
{
    using CyveTix.App.Models;

    /// <summary>
    /// Base timeline monitor item.
    /// </summary>
    public abstract class BaseTimelineMonitorItem : MonitorItem
    {
        /// <summary>
        /// Gets the entity type.
        /// </summary>
        /// <value>The type of the entity.</value>
        public abstract EntityType EntityType { get; }
    }
}
