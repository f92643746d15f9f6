namespace CyveTix.App.Models.Chat
{
	/// <summary>
	/// Values are explicit, so stored numbers keep their meaning if entries are reordered.
	/// </summary>
	public enum ChatAttachmentType
	{
		Account = 0,
		Document = 1,
		Project =2,
		Photo=3,
		Person = 4,
		Opportunity = 5,
		Request = 6,
		Item=7,
		Attachment = 8
	}
}
