/*
 * Code-behind for a Xamarin.Forms view that gives its DocumentListViewModel a reference back to
 * itself and exposes the XAML-defined ModePanel grid.
 */
using CyveTix.App.Controls;
using TorveDor.Document.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Document.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DocumentListView : ContentView
	{
        public DocumentListView()
		{
			// Builds the XAML tree, which assigns ModePanel; GetModePanel relies on this having
			// run.
			InitializeComponent();
		}

        public Grid GetModePanel()
        {
            return ModePanel;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Runs on every context change; a context of another type leaves an earlier view
            // model's View pointing here.
            if (BindingContext is DocumentListViewModel vm)
            {
                vm.View = this;
            }
		}
    }
}
