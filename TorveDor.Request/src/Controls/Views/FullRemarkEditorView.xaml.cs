/*
 * Code-behind for a view whose XAML markup is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FullRemarkEditorView
    {
        public FullRemarkEditorView()
        {
            // Builds the elements declared in XAML; named elements are null before this.
            InitializeComponent();
        }
    }
}
