/*
 * Backs the compiled menu page by resolving its MenuViewModel from the DryIoc container and using
 * it as the page's binding context.
 */
using CyveTix.App.ViewModels;

using DryIoc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.CommunityToolkit.UI.Views;


namespace CyveTix.App.Views
{	
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class MenuView : ContentPage
	{	
		public MenuView ()
		{
            var vm = IoC.Container.Resolve<MenuViewModel>();
            BindingContext = vm;
			// The context is set before the XAML loads, so its bindings already see the view
			// model.
			InitializeComponent ();
		}
	}
}
