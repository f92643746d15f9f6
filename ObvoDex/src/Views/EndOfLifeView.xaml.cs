/*
 * Code-behind whose constructor builds this content view from its compiled XAML markup.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvoDex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EndOfLifeView : ContentView
	{
		public EndOfLifeView()
		{
			InitializeComponent();
		}
	}
}
