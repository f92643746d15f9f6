/*
 * Code-behind for a XAML content view, doing nothing beyond loading markup.
 */
using Xamarin.Forms;

namespace Calvetro.FieldService.Views
{
    public partial class SolutionBrowserView : ContentView
    {
        public SolutionBrowserView()
        {
            InitializeComponent();
        }
    }
}
