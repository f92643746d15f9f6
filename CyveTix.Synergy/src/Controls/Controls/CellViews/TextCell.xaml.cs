/*
 * Xamarin.Forms view cell built from compiled XAML, whose tap handler moves input focus to its
 * DescriptionText element.
 */
using System;
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.Synergy.Controls.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextCell : NonTappableViewCell
    {
        public TextCell()
        {
            // Creates the XAML elements, including DescriptionText, so this must run before
            // CellTapped can focus it.
            InitializeComponent();
        }

        public void CellTapped(object sender, EventArgs args)
        {
            DescriptionText.Focus();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }
    }
}
