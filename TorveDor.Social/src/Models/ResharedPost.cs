namespace TorveDor.Social.Models
{
    /// <summary>
    /// Reshared post
    /// </summary>
    public class ResharedPost
    {
    }
}
