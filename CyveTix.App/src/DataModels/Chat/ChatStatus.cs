namespace CyveTix.App.DataModels.Chat
{
	/// <summary>
	/// Values are explicit, so they stay stable when stored or exchanged as integers.
	/// </summary>
	public enum ChatStatus
	{
		/// <summary>
		/// Zero is the default for an unset status.
		/// </summary>
		None = 0,
		Sent = 1,
		Delivered = 2,
		Deleted = 3,
		DeletedForAll = 4,

		/// <summary>
		/// A new line as posted; the server sets the real status.
		/// </summary>
		Normal = None
	}
}
