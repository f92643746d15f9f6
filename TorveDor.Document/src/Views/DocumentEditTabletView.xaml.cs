/*
 * Tablet edit screen that passes its editor and attachments-list controls to a
 * DocumentEditViewModel whenever one becomes the binding context, and animates a side bar in or
 * out. The view model only receives the controls after the binding context is set; any other
 * context type is ignored.
 */
using TorveDor.Document.ViewModels;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Document.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentEditTabletView : ContentView
    {
        public DocumentEditTabletView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Runs on every binding-context change, so a newly assigned view model also receives
            // these controls.
            if (this.BindingContext is DocumentEditViewModel vm)
            {
                vm.Editor = this.editor;
                vm.AttachmentsList = this.attachmentsList;
            }
        }

        public async Task AnimateSideBar(bool open)
        {
            if (open)
            {
                // Start values are set explicitly, so each opening begins fully transparent and
                // 300 units to the right, whatever state an earlier animation left.
                this.SideBar.Opacity = 0;
                this.SideBar.TranslationX = 300;
                // The fade is started but not awaited; it also runs 250 ms, so it ends about when
                // the awaited slide finishes.
                _ = this.SideBar.FadeTo(1, 250, Easing.SinOut);
                _ = await this.SideBar.TranslateTo(0, 0, 250, Easing.SinOut);
            }
            else
            {
                this.SideBar.Opacity = 1;
                this.SideBar.TranslationX = 0;
                _ = this.SideBar.FadeTo(0, 250, Easing.SinIn);
                _ = await this.SideBar.TranslateTo(300, 0, 250, Easing.SinIn);
            }
        }
    }
}
