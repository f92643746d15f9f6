/*
 * Code-behind for a Xamarin.Forms view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentEditorView : ContentView
    {
        public AttachmentEditorView()
        {
            // Builds the XAML-declared children before any named element is used.
            InitializeComponent();
        }
    }
}
