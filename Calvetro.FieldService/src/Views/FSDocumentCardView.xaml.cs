/*
 * Code-behind for a reusable view whose layout is declared in its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.FieldService.Views
{        
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FSDocumentCardView : ContentView
	{
		public FSDocumentCardView()
		{
			// Builds the XAML-declared controls; named elements stay null until this runs.
			InitializeComponent();
		}
	}
}
