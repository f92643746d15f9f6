/*
 * Builds this view's visual tree from its XAML at runtime, then looks up three named elements and
 * stores them in fields of the partial class.
 */
using CyveTix.Helpers;
using CyveTix.Synergy.Controls.Controls.CellModels;
using TorveDor.Document.Models;
using TorveDor.Document.ViewModels;
using CyveTix.App.Controls.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using AttachmentItem = TorveDor.Document.Models.AttachmentItem;
using Device = Xamarin.Forms.Device;
using DocumentCardViewModel = TorveDor.Document.ViewModels.DocumentCardViewModel;
using WebViewSource = Xamarin.Forms.WebViewSource;

namespace TorveDor.Document.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentCardTabletView : ContentView
    {
        private void __InitComponentRuntime()
        {
            // This must run before the lookups, because the named elements only exist in the name
            // scope once the XAML is loaded.
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(DocumentCardTabletView));
            // Each lookup relies on the XAML using exactly this name for an element of the stated
            // type.
            SideBar = this.FindByName<Grid>("SideBar");
            attachmentsContainer = this.FindByName<Grid>("attachmentsContainer");
            attachmentsList = this.FindByName<CollectionView>("attachmentsList");
        }
    }
}
