namespace TorveDor.Social.Helpers
{
    /// <summary>
    /// Represents single types of attachments that can be attached to social update
    /// </summary>
    public enum SocialAttachmentType
    {
        /// <summary>
        /// Values are explicit and out of order, with 6 and 14 to 19 unused; each member keeps its
        /// number, so change none of them.
        /// </summary>
        account = 1, //0x01
		document = 2, //0x02
		project = 3, //0x03
		workspace = 4, //0x04
		photo = 5, //0x05
		url = 7, //0x07
		person = 8, //0x08
		item = 9, //0x09
		poll = 10, //0x0a
		group = 20, //0x14
		opportunity = 11, //0x0b
		request = 13, //0x0d
		attachment = 21, //0x15
		post = 12 //0x0c
    }
        
}
