/*
 * Code-behind for an action sheet view; the constructor only loads its XAML-defined layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views
{
    public partial class ActionSheetView 
    {
        public ActionSheetView()
        {
            InitializeComponent();
        }
    }
}
