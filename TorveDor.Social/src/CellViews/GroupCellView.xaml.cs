/*
 * A cell view that loads its compiled XAML layout and passes its appearing event on to its binding
 * context.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Social.CellViews {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupCellView : CyveTix.App.Controls.BaseViewCell {
        public GroupCellView() {
            InitializeComponent();
        }
        /// <summary>
        /// Only a binding context implementing IPageLifeCylceEvents is notified; any other binding
        /// context, or none, is skipped.
        /// </summary>
        protected override void OnAppearing() {
            base.OnAppearing();
            (this.BindingContext as CyveTix.App.Helpers.IPageLifeCylceEvents)?.OnAppearing();
        }
    }
}
