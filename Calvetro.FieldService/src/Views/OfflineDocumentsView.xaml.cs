/*
 * Code-behind for a XAML content view, with no logic beyond loading markup.
 */
using Xamarin.Forms;

namespace Calvetro.FieldService.Views
{
    public partial class OfflineDocumentsView : ContentView
    {
        public OfflineDocumentsView()
        {
            InitializeComponent();
        }
    }
}
