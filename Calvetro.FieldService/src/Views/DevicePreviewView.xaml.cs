/*
 * Xamarin.Forms content view code-behind whose constructor only builds the layout declared in its
 * XAML.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.FieldService.Views
{
    public partial class DevicePreviewView : ContentView
    {
        public DevicePreviewView ()
        {
            InitializeComponent ();
        }
    }
}
