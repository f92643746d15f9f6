namespace TorveDor.Social.Models
{
    /// <summary>Poll Type</summary>
    public enum PollType
    {
        /// <remarks>1</remarks>
        Normal = 1,
        /// <remarks>2</remarks>
        Multi,
        /// <remarks>3</remarks>
        Linear
    }
}
