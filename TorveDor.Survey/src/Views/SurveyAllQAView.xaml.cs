/*
 * Code-behind for a content view whose layout is compiled from XAML and loaded on construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Survey.Views
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class SurveyAllQAView : ContentView
    {
        public SurveyAllQAView()
        {
            // Builds the XAML-declared content, so named elements stay null until this call
            // returns.
            InitializeComponent();
        }
    }
}
