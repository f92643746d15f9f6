/*
 * A view cell built from compiled XAML whose CellTapped handler moves input focus to EntryCell.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.Synergy.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComboCell : CyveTix.App.Controls.NonTappableViewCell
    {
        public ComboCell()
        {
            // Loads the XAML layout, which must happen before CellTapped can reach EntryCell.
            InitializeComponent();
        }

        public void CellTapped(object sender, EventArgs args)
        {
            EntryCell.Focus();
        }
    }
}
