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
		Attachment = 8,

		/// <summary>
		/// Any other record of the ERP, shown with the icon its title asks for.
		/// </summary>
		Entity = 9,

		// Names the modules use for the values above.
		Image = Photo,
		File = Attachment,
		Resource = Person,
		Employee = Person,
		EmployeeAttachmentType = Person,
		DocumentOrActivity = Document,
		ERPObject = Entity
	}
}
