using System;
namespace TorveDor.Social.ViewModels
{
    /// <summary>
    /// Post option result.
    /// </summary>
    public class PostOptionResult
    {

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public string PostId { get; set; }

        /// <summary>
        /// Gets or sets the reply identifier.
        /// </summary>
        /// <value>The reply identifier.</value>
        public string ReplyId { get; set; }

        /// <summary>
        /// Gets or sets the action.
        /// </summary>
        /// <value>The action.</value>
        public PostOptionsOverlayViewModel.PostAction Action { get; set; }

        /// <summary>
        /// Gets or sets the error.
        /// </summary>
        /// <value>The error.</value>
        public string Error { get; set; }
    }
}
