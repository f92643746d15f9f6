/*
 * When its binding context changes, this view passes its Root and Overlay to the new context if
 * that context is an AllMenuItemsViewModel.
 */
using CyveTix.App.Controls.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Controls.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AllMenuItemsView : ContentView
    {
        public AllMenuItemsView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            // If the context is null or another type, the conditional call below does nothing.
            base.OnBindingContextChanged();
            (BindingContext as AllMenuItemsViewModel)?.PassViews(Root, Overlay);
        }
    }
}
