using Calvetro.FieldService.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.FieldService.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToDoListView : ContentView
    {
        private ToDoListViewModel _vm;

        public ToDoListView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The as cast yields null for any other binding context, so the View assignment is
            // skipped.
            _vm = BindingContext as ToDoListViewModel;

            if (_vm != null)
                _vm.View = this;
        }

        public async void ShowPopup(ViewCell cell)
        {
            // Opacity is zeroed before the views become visible, so both fade in from fully
            // transparent.
            PopupView.Opacity = 0;
            BackgroundView.Opacity = 0;
            BackgroundView.IsVisible = true;
            PopupView.IsVisible = true;

            // The background stops at 0.7, so the content behind it stays partly visible.
            BackgroundView.FadeTo(0.7, 100, Easing.Linear);
            PopupView.FadeTo(1, 100, Easing.Linear);
        }

        public async void HidePopup()
        {
            // The popup fades out before the background does, and both are hidden only after both
            // fades finish.
            await PopupView.FadeTo(0, 100, Easing.Linear);
            await BackgroundView.FadeTo(0, 100, Easing.Linear);

            BackgroundView.IsVisible = false;
            PopupView.IsVisible = false;
        }
    }
}
