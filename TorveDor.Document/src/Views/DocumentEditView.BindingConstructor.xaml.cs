/*
 * Binds the rich text editor and attachments list to view model properties in code, so they follow
 * whatever binding context the view gets.
 */
using CyveTix.App.Controls.ViewModels;
using TorveDor.Document.ViewModels;
using Telerik.XamarinForms.RichTextEditor;
using Xamarin.Forms;

namespace TorveDor.Document.Views
{
    public partial class DocumentEditView : ContentView
    {
        public DocumentEditView()
        {
            // Must run first, because it creates the named controls used below; before it, they
            // are null.
            InitializeComponent();

            // nameof keeps these binding paths checked at compile time if a view model property is
            // renamed.
            editor.SetBinding(VisualElement.IsVisibleProperty, nameof(DocumentEditViewModel.IsContentVisible));
            editor.SetBinding(RadRichTextEditor.SourceProperty, nameof(DocumentEditViewModel.DocumentBody));

            attachmentsContainer.SetBinding(VisualElement.IsVisibleProperty, nameof(DocumentEditViewModel.IsAttachmentsVisible));
            attachmentsList.SetBinding(ItemsView.ItemsSourceProperty, nameof(DocumentEditViewModel.Attachments));
        }
    }
}
