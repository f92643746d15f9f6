/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RemarkEditorView : ContentView
    {
        public RemarkEditorView()
        {
            // Builds the XAML-declared children; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
