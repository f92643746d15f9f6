/*
 * Code-behind for a XAML content view; nothing runs besides loading markup.
 */
using Xamarin.Forms;

namespace Calvetro.FieldService.Views
{
    public partial class ProgressView : ContentView
    {
        public ProgressView()
        {
            InitializeComponent();
        }
    }
}
