/*
 * Code-behind for a Xamarin.Forms content view whose XAML layout is compiled ahead of time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Survey.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailBrowserView : ContentView
    {
        public EmailBrowserView()
        {
            // Builds the XAML-declared elements, which cannot be used before this call.
            InitializeComponent();
        }
    }
}
