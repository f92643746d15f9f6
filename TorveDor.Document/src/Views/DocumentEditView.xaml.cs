/*
 * Hands a DocumentEditViewModel direct references to this view's editor and attachments list each
 * time the binding context changes, so the view model can work with those controls.
 */
using TorveDor.Document.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Document.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentEditView : ContentView
    {
        const int editorContainerTopPadding = 80;

        public DocumentEditView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Any other binding context, including null, yields null here and leaves the controls
            // unassigned.
            var viewModel = BindingContext as DocumentEditViewModel;

            if (viewModel != null)
            {
                viewModel.Editor = editor;
                viewModel.AttachmentsList = attachmentsList;
            }
        }

    }
}
