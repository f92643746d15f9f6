/*
 * Connects the note editing view to a NoteEditViewModel whenever the binding context changes,
 * handing it the attachments list and editor controls.
 */
using TorveDor.Document.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Document.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NoteEditView : NoteEditContentView
	{
		private const int editorContainerTopPadding = 80;

		public NoteEditView()
		{
			InitializeComponent();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			if (BindingContext is NoteEditViewModel viewModel)
			{
				// Only platforms other than UWP and Android react to editor focus changes here.
				if (Device.RuntimePlatform != Device.UWP && Device.RuntimePlatform != Device.Android)
				{
					viewModel.EditorFocusChanged += (focused) => AnimateAttachmentsVisibility(focused);
				}
				viewModel.AttachmentsList = attachmentsList;
				viewModel.Editor = editor;
			}
		}

		private async void AnimateAttachmentsVisibility(bool focused)
		{
		}
	}
}
