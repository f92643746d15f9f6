/*
 * Code-behind for a content view whose layout is declared in its paired XAML.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Controls.Views
{
    public partial class LiveSearchBarView : ContentView
    {
        public LiveSearchBarView ()
        {
            // Builds the XAML-declared child elements.
            InitializeComponent ();
        }
    }
}
