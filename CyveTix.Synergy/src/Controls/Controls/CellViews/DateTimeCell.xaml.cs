/*
 * Cell whose layout comes from compiled XAML; its CellTapped handler sends input focus to the
 * DatePickerEntry element.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyveTix.App.Controls;

namespace CyveTix.Synergy.Controls.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DateTimeCell : NonTappableViewCell
    {
        #region Constructors

        public DateTimeCell()
        {
            // Creates the XAML-named elements, so DatePickerEntry is null until this call.
            InitializeComponent();
        }

        #endregion Constructors


        public void CellTapped(object sender, EventArgs args)
        {
            DatePickerEntry.Focus();
        }
    }
}
