/*
 * Sets up a compiled-XAML cell whose votes and attachments layouts get item templates.
 */
using CyveTix.App;
using CyveTix.App.Controls;
using TorveDor.Social.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Social.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PostCardCell : BaseViewCell
	{
		public PostCardCell ()
		{
			InitializeComponent();
			// Runs after InitializeComponent, which creates the named layouts set here.
			BindableLayout.SetItemTemplate(VotesLayout, CreateVoteItemTemplate());
			BindableLayout.SetItemTemplate(AttachmentsLayout, CreateAttachmentTemplate());
		}
	}
}
