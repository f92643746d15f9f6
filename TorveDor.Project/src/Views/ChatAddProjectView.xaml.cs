/*
 * Code-behind for the chat add-project view; its constructor only loads the XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Project.Views
{
    public partial class ChatAddProjectView : ContentView
    {
        public ChatAddProjectView()
        {
            InitializeComponent();
        }
    }
}
