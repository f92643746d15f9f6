/*
 * Keypad view whose content is built by the generated InitializeComponent.
 */
using Xamarin.Forms;

namespace CyveTix.App.Controls.Views
{
    public partial class KeyPadView : ContentView
    {
        public KeyPadView()
        {
            // Must run first; child controls don't exist before this call.
            InitializeComponent();
        }
    }
}
