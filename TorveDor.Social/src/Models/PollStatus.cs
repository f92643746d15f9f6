/*
 * Lists the states a poll can be in: open or closed.
 */
namespace TorveDor.Social.Models
{
    /// <summary>Poll Status</summary>
    public enum PollStatus
    {
        /// <summary>
        /// With no explicit values, Open is 0 and Closed is 1.
        /// </summary>
        Open,
        Closed
    }
}
