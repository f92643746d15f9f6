/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from XAML compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Survey.Controls.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentEditorView : ContentView {
        public AttachmentEditorView() {
            // Creates the elements declared in the XAML, so they exist only after this call.
            this.InitializeComponent();
        }
    }
}
