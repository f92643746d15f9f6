using TorveDor.Social.Controls;
using TorveDor.Social.Models;
using System;

namespace TorveDor.Social.Interfaces
{
    /// <summary>
    /// Indicates that entity supports attaching an source
    /// </summary>
    public interface ISupportEntity
    {
        /// <summary>
        /// Container that holds items
        /// </summary>
        SingleEntityContainer EntityContainer { get; }
        /// <summary>
        /// Occurs when tapping on a single entity
        /// </summary>
        event EventHandler<BaseSocialAttachedObject> EntityTapped;
    }
}
