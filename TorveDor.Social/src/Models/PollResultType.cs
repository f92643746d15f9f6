namespace TorveDor.Social.Models
{
    /// <summary>Poll Result Type</summary>
    public enum PollResultType
    {
        /// <remarks>1</remarks>
        Normal = 1,
        /// <remarks>2</remarks>
        AfterClose,
        /// <remarks>3</remarks>
        NoResult
    }
}
