namespace TorveDor.Social.ViewModels
{
    /// <summary>
    /// Represents the type of a new post
    /// </summary>
    public enum NewPostType
    {
        /// <summary>
        /// A new post of type text is created.
        /// </summary>
        Text,
        /// <summary>
        /// A new post of type picture is created.
        /// </summary>
        Camera,
        /// <summary>
        /// A new post of type attachment is created.
        /// </summary>
        Attachment,
        /// <summary>
        /// A new post of type post is created.
        /// </summary>
        Post
    }
}
