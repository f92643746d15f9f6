/*
 * Describes one document action: name, caption, icon and its grid position, with ColumnSpan
 * defaulting to one column.
 */
using System.IO;

namespace TorveDor.Document.Models
{
	public class DocumentAction
	{
		public string Name { get; set; }

		public string Caption { get; set; }

		public string CaptionInCaps
		{
			get
			{
				// The caption is upper-cased with invariant culture, and a null Caption stays
				// null.
				return Caption?.ToUpperInvariant();
			}
		}

		public Stream Icon { get; set; }

		public int Row { get; set; }

		public int Column { get; set; }

		public int ColumnSpan { get; set; } = 1;

	}
}
