/*
 * Code-behind for a XAML-compiled list cell that only loads its markup when constructed.
 */
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Social.CellViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SocialPushTypeCell : BaseViewCell
	{
		#region Constructor

		public SocialPushTypeCell()
		{
			// Builds the children declared in the XAML; without this call the cell has no content.
			InitializeComponent();
		}

		#endregion
	}
}
