namespace TorveDor.Social.Helpers
{
    /// <summary>
    /// Represents the kinds of receivers of a social update
    /// </summary>
	public enum SocialReceiverType
    {
        /// <summary>
        /// No explicit values, so group is 0, employee 1 and everyone 2; inserting or reordering
        /// members shifts those numbers.
        /// </summary>
        group,
        employee,
        everyone
    }
}
