/*
 * A list view cell whose layout comes from its paired XAML, compiled at build time.
 */
using CyveTix.App.Controls;
using CyveTix.App.Helpers;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.FieldService.Controls.Cells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FSDocumentCell : BaseViewCell
	{
		public FSDocumentCell()
		{
			// Builds the XAML-declared views; named elements stay null until this call.
			InitializeComponent();
		}
	}
}
