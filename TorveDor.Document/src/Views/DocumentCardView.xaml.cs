/*
 * Sets up the document card's attachment list: the constructor gives it a template that builds
 * each attachment tile, and whenever the binding context becomes a DocumentCardViewModel, the view
 * hands that view model the list control.
 */
using TorveDor.Document.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Document.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentCardView : ContentView
    {
        public DocumentCardView()
        {
            InitializeComponent();
            // InitializeComponent must run first so attachmentsList exists. Passing this lets each
            // tile bind its tap to the list's context.
            attachmentsList.ItemTemplate = new DataTemplate(new AttachmentTemplate { parentValues = new object[] { this } }.LoadDataTemplate);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Only a DocumentCardViewModel receives the control; a null or any other binding
            // context is skipped.
            if (this.BindingContext is DocumentCardViewModel viewModel)
            {
                viewModel.AttachmentsList = this.attachmentsList;
            }
        }
    }
}
