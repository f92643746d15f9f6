namespace TorveDor.Social.Helpers
{
    /// <summary>
    /// Represents type of feed that is being applied on the each specific screen
    /// </summary>
    public enum FeedFilter
    {
        /// <summary>
        /// Members are lowercase, so an implementation can use the name as it stands, and renaming
        /// one changes the feed that is requested.
        /// </summary>
        getlist,
        getposts,
        getnews,
        getwfl
    }
}
