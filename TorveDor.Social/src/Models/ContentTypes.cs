namespace TorveDor.Social.Models
{
    /// <summary>
    /// Represents the types of content available in a social update
    /// </summary>
    public enum ContentTypes
    {
        /// <summary>
        /// Normal character
        /// </summary>
        Normal,
        /// <summary>
        /// Url
        /// </summary>
        URL,
        /// <summary>
        /// Bullet character
        /// </summary>
        Bullet
    }
}
