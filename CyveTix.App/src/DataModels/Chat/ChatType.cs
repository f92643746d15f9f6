/*
 * Chat kinds with fixed values; zero, the default of an unset field, is Undefined.
 */
namespace CyveTix.App.DataModels.Chat
{
	public enum ChatType
	{
		Undefined = 0,
		OneToOne = 1,
		Conference = 2
	}
}
