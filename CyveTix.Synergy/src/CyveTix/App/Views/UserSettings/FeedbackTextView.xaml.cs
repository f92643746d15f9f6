/*
 * Code-behind for a content view whose constructor loads its XAML-defined layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views.UserSettings
{
    public partial class FeedbackTextView : ContentView
    {
        public FeedbackTextView()
        {
            InitializeComponent();
        }
    }
}
