/*
 * Code-behind for a XAML-compiled content view that does nothing beyond loading its markup.
 */
using Xamarin.Forms.Xaml;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using Xamarin.Forms;

namespace TorveDor.Report.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportCardView : ContentView
    {
        public ReportCardView()
        {
            // Builds the XAML-declared children; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
