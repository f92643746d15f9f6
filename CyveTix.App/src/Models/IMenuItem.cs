/*
 * Contract for a menu entry with its cell model, identifier, icon, caption and term id, flags for
 * selection and the edit menu, and ordering values.
 */
using System.IO;
using CyveTix.App.Controls.CellModels;

namespace CyveTix.App.Models
{
	public interface IMenuItem
	{
		IMenuCellModel Menu { get; }

		string Identifier { get; }

		Stream IconSource { get; set; }

		/// <summary>
		/// Order is kept apart from DefaultOrder, so a reordered menu can go back to its starting
		/// order.
		/// </summary>
		int Order { get; set; }

		int DefaultOrder { get; set; }

		bool Selected { get; set; }

		string Caption { get; set; }

		int MenuItemIdentifier { get; set; }

		bool ShowInEditMenu { get; set;  }

		string TermId { get; set; }
	}
}
