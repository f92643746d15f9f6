/*
 * Code-behind of the process flow view; its constructor only loads the compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProcessFlowView : ContentView
    {
        public ProcessFlowView()
        {
            InitializeComponent();
        }
    }
}
