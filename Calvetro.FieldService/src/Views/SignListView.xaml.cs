/*
 * Code-behind for a XAML content view; the constructor only loads markup.
 */
using Xamarin.Forms;

namespace Calvetro.FieldService.Views
{
    public partial class SignListView : ContentView
    {
        public SignListView()
        {
            InitializeComponent();
        }
    }
}
