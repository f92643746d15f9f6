/*
 * Code-behind for a XAML cell: the constructor loads its markup, and a tap handler moves keyboard
 * focus into the Values element.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.Synergy.Controls.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SecurityLevelCell : CyveTix.App.Controls.NonTappableViewCell
    {
        public SecurityLevelCell()
        {
            InitializeComponent();
        }

        public void CellTapped(object sender, EventArgs args)
        {
            // Values is only set after InitializeComponent has run.
            Values.Focus();
        }
    }
}
