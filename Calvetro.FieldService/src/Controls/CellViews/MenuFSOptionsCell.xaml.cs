/*
 * Non-tappable list cell that passes its appearing event on to its binding context and gives
 * callers its BallOfSteel element, which InitializeComponent sets.
 */
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.FieldService.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuFSOptionsCell : NonTappableViewCell
    {
        public MenuFSOptionsCell()
        {
            InitializeComponent();

        }

        protected override void OnAppearing()
		{
			// The null-conditional cast skips a null context or one without IPageLifeCylceEvents.
			base.OnAppearing();

			(BindingContext as IPageLifeCylceEvents)?.OnAppearing();
		}

        public View GetBall()
        {
            return BallOfSteel;
        }
    }
}
