/*
 * PIN input view code-behind that hands callers two named child views and switches the main
 * stack's visual state by name.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views.Pin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InputPinView : ContentView
    {
        public InputPinView()
        {
            // Assigns the XAML-named fields, which the accessors and GoToState below rely on.
            InitializeComponent();
        }

        public View GiveUsTheFinger()
        {
            return TheFinger;
        }

        public View GiveCodeArea()
        {
            return CodeArea;
        }

        public void GoToState(string stateName)
        {
            VisualStateManager.GoToState(MainStack, stateName);
        }
    }
}
