/*
 * Code-behind for a compiled XAML content view that only loads its markup.
 */
using CyveTix.App.Controls;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using TorveDor.Document.Controls.CellModels;
using TorveDor.Document.ViewModels;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Document.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    // ReSharper disable once RedundantExtendsListEntry
    public partial class NotesListView : ContentView
    {
        public NotesListView()
        {
            // Builds the controls declared in the XAML; named elements stay null until this call
            // returns, so any setup added here must come after it.
            InitializeComponent();
        }
    }
}
