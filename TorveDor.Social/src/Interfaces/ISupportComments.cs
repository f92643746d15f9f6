namespace TorveDor.Social.Interfaces
{
    /// <summary>
    /// Indicates that entity supports comments
    /// </summary>
    public interface ISupportComments
    {
        /// <summary>
        /// Gets or sets the text value in format "XX comments"
        /// </summary>
        string CommentCount {get; set;}
        /// <summary>
        /// Gets or sets the comment icon
        /// </summary>
        string CommentIcon { get; set; }
    }
}
