/*
 * Code-behind for the conflict errors view; its constructor only loads the XAML layout.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.FieldService.Views
{
    public partial class ConflictErrorsView : ContentView
    {
        public ConflictErrorsView()
        {
            InitializeComponent();
        }
    }
}
