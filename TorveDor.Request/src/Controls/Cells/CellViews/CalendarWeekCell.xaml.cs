/*
 * Content view whose visual layout comes from its paired XAML markup, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarWeekCell : ContentView
    {
        public CalendarWeekCell()
        {
            // Loads the XAML-defined children; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
