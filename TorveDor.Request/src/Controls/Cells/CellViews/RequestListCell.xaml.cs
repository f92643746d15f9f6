/*
 * List cell that, on appearing, passes the appearing event on to its binding context when that
 * context implements IPageLifeCylceEvents.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;

namespace TorveDor.Request.Controls.Cells.CellViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RequestListCell : BaseViewCell
	{
		public RequestListCell ()
		{
			InitializeComponent ();
		}

		#region Overrides

		/// <summary>
		/// A null binding context, or one of another type, is skipped.
		/// </summary>
		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			(BindingContext as IPageLifeCylceEvents)?.OnAppearing ();
		}

		#endregion
	}
}
