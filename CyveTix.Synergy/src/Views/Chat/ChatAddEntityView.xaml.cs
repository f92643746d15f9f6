/*
 * Code-behind for a content view whose layout is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.Synergy.Views.Chat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatAddEntityView : ContentView
    {
        public ChatAddEntityView()
        {
            // Builds the controls declared in XAML, so named elements are set only after this
            // call.
            InitializeComponent();
        }
    }
}
