/*
 * A Xamarin.Forms cell whose CellTapped handler moves keyboard focus to its AmountText element.
 */
using CyveTix.App.Controls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.Synergy.Controls.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AmountCell : NonTappableViewCell
    {
        public AmountCell()
        {
            // Builds the XAML-defined elements, including AmountText, which CellTapped needs
            // before it can set focus.
            InitializeComponent();
        }

        public void CellTapped(object sender, EventArgs args)
        {
            AmountText.Focus();
        }
    }
}
