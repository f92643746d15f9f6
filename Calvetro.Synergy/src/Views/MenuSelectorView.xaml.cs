/*
 * Code-behind for a content view whose constructor just builds its XAML-defined layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.Synergy.Views
{
	public partial class MenuSelectorView : ContentView
	{
		public MenuSelectorView()
		{
			InitializeComponent();
		}
	}
}
