/*
 * Code-behind of the signature bar view; its constructor only loads the compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignatureBarView : ContentView
    {
        public SignatureBarView()
        {
            InitializeComponent();
        }
    }
}
