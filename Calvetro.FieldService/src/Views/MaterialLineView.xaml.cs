/*
 * Code-behind for a XAML content view; the constructor only loads its markup.
 */
using Xamarin.Forms;

namespace Calvetro.FieldService.Views
{
    public partial class MaterialLineView : ContentView
    {
        public MaterialLineView()
        {
            InitializeComponent();
        }
    }
}
