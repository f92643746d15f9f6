/*
 * Pairs an identifier with a caption text for a separator.
 */
namespace CyveTix.Synergy.Models
{
	public class SeparatorCaption
	{
		public string Identifier { get; set; }
		public string Caption { get; set; }
	}
}
