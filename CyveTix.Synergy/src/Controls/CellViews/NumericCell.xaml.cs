/*
 * Code-behind for a numeric cell view; tapping the cell moves keyboard focus to its EntryCell
 * entry.
 */
using CyveTix.App.Constants;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.Synergy.Controls.CellViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NumericCell
	{
		public NumericCell()
		{
			InitializeComponent();
		}
		public void CellTapped(object sender, EventArgs args)
		{
			EntryCell.Focus();
		}

	}
}
