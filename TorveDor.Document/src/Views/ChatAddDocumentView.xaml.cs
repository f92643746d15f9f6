/*
 * Code-behind for a content view whose visual content comes entirely from its compiled XAML
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyveTix.App.Controls;
using TorveDor.Document.ViewModels;
using CyveTix.App.Helpers;

namespace TorveDor.Document.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatAddDocumentView : ContentView
    {
        public ChatAddDocumentView()
        {
            // Builds the elements declared in XAML; they exist only after this call.
            InitializeComponent();
        }
    }
}
