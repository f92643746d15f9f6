/*
 * Base cell that paints its view with CellBackgroundColor when shown, briefly dims on tap, and
 * registers itself with any BaseCellModel it is bound to.
 */
using CyveTix.App.Controls;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace CyveTix.App.Controls
{
	public class BaseViewCell : ViewCell
	{
		public BaseViewCell()
		{
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // View must already be set by a subclass.
            View.BackgroundColor = (Color) Application.Current.Resources["CellBackgroundColor"];
        }

        protected override void OnTapped()
        {
            base.OnTapped();

            // Posted to the main thread so OnTapped returns at once: fade to 0.7 over 50 ms, hold
            // 100 ms, back over 300 ms, about 450 ms in all.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await View.FadeTo(0.7, 50, Easing.SinIn);
                await Task.Delay(100);
                await View.FadeTo(1, 300, Easing.SinOut);
            });
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var cellModel = BindingContext as BaseCellModel;

            cellModel?.SetView(this);
        }
    }
}
