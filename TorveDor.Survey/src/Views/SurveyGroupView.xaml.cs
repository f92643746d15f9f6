/*
 * Xamarin.Forms content view whose layout comes from its XAML, compiled ahead of time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Survey.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyGroupView : ContentView
    {
        public SurveyGroupView()
        {
            // Builds the XAML-declared children; without this call the view shows nothing.
            InitializeComponent();
        }
    }
}
