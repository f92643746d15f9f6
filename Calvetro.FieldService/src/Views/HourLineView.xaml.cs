/*
 * Content view code-behind that only loads its XAML layout on construction.
 */
using Xamarin.Forms;

namespace Calvetro.FieldService.Views
{
    public partial class HourLineView : ContentView
    {
        public HourLineView()
        {
            InitializeComponent();
        }
    }
}
