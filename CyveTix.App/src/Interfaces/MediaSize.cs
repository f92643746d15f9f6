/*
 * Sizes an image can be resized to, with Original and None as options.
 */
namespace CyveTix.App.Interfaces
{
	public enum MediaSize
	{
		None,
		Small,
		Medium,
		Large,
		Original
	}
}
