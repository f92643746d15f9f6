/*
 * Defines a Xamarin.Forms content view whose contents are built from its compiled XAML markup when
 * it is constructed.
 */
using CyveTix.App.Controls;
using Calvetro.FieldService.Application.ViewModels;
using Calvetro.FieldService.Constants;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace Calvetro.FieldService.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainCardView : ContentView
	{
		public MainCardView ()
		{
            // Without this call the elements declared in XAML are never created, and the view
            // stays empty.
            InitializeComponent ();
        }
    }
}
