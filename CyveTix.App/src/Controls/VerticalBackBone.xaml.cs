/*
 * Code-behind for a XAML content view; the constructor only builds the view's compiled XAML
 * layout.
 */
using System.Resources;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerticalBackBone : ContentView
    {
        public VerticalBackBone()
        {
            
            // Creates the elements declared in the XAML, so they exist only after this call.
            this.InitializeComponent();

        }
    }
}
