/*
 * Xamarin.Forms content view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Survey.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyHeaderView : ContentView
    {
        public SurveyHeaderView()
        {
            // Builds the XAML-declared children; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
