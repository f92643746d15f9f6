/*
 * Code-behind of the week list cell, a BaseViewCell that only loads its compiled XAML.
 */
using CyveTix.App.Controls;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.HourEntry.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WeekListCell : BaseViewCell
    {
        public WeekListCell()
        {
            InitializeComponent();
        }
    }
}
