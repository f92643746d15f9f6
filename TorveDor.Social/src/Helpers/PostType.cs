namespace TorveDor.Social.Helpers
{
    /// <summary>
    /// Represents type of post
    /// </summary>
	public enum PostType
    {
		/// <summary>
		/// Values are explicit and 6 is skipped, so numbers must stay fixed, and adding 6 or
		/// reordering members changes what stored or received values mean.
		/// </summary>
		normal = 1, //0x00000001
		groupInfo = 2, //0x00000002
		request = 3, //0x00000003
		news = 4, //0x00000004
		reminder = 5, //0x00000005
		realNews = 7, //0x00000007
		poll = 8 //0x00000008
	}
}
