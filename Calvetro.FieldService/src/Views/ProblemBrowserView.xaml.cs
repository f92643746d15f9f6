/*
 * Code-behind for a XAML content view; its constructor only builds markup.
 */
using Xamarin.Forms;

namespace Calvetro.FieldService.Views
{
    public partial class ProblemBrowserView : ContentView
    {
        public ProblemBrowserView()
        {
            InitializeComponent();
        }
    }
}
