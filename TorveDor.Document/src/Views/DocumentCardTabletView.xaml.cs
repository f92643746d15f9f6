/*
 * Tablet card view that passes its attachments list to a bound DocumentCardViewModel on each
 * binding-context change, and slides a side bar in or out from the right while fading it.
 */
using System.Threading.Tasks;
using TorveDor.Document.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Document.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentCardTabletView : ContentView
    {
        public DocumentCardTabletView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Any other kind of binding context leaves the list unassigned.
            if (BindingContext is DocumentCardViewModel viewModel)
                viewModel.AttachmentsList = attachmentsList;
        }

        public async Task AnimateSideBar(bool open)
        {
            if (open)
            {
                SideBar.Opacity = 0;
                SideBar.TranslationX = 300;

                // The fade is not awaited, so it runs alongside the slide; both last 250 ms, so
                // awaiting the slide ends the method when both finish.
                SideBar.FadeTo(1, 250, Easing.SinOut);
                await SideBar.TranslateTo(0, 0, 250, Easing.SinOut);
            }
            else
            {
                SideBar.Opacity = 1;
                SideBar.TranslationX = 0;

                SideBar.FadeTo(0, 250, Easing.SinIn);
                await SideBar.TranslateTo(300, 0, 250, Easing.SinIn);
            }
        }
    }
}
