/*
 * Code-behind for a content view that only loads its XAML-defined layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Controls.Views
{
    public partial class DecimalButtonsView : ContentView
    {
        public DecimalButtonsView()
        {
            InitializeComponent();

        }
    }
}
