/*
 * Code-behind whose constructor only loads the element tree declared in this content view's XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views.UserSettings
{
    public partial class MenuEditorView : ContentView
    {
        public MenuEditorView()
        {
            InitializeComponent();
        }
    }
}
