/*
 * Xamarin.Forms view compiled from XAML that exposes its ModePanel grid and hands itself to a
 * RequestListViewModel binding context.
 */
using CyveTix.App.Controls;
using CyveTix.App.Controls.ViewModels;
using TorveDor.Request.Controls.Cells;
using TorveDor.Request.Controls.Cells.CellModels;
using TorveDor.Request.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestListView : ContentView
    {
        public RequestListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ModePanel is filled in by InitializeComponent, so this returns it once the constructor
        /// has run.
        /// </summary>
        public Grid GetModePanel() 
        { 
            return ModePanel;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Other binding context types are ignored, and no view reference is set for them.
            if (BindingContext is RequestListViewModel viewModel)
            {
                viewModel.View = this;
            }
        }
    }
}
