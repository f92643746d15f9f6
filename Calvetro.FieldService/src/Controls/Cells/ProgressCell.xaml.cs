/*
 * A view cell with two animations: a bouncing pop-in for its done icon and a half-second fade-in
 * of the whole view.
 */
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.FieldService.Controls.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgressCell : NonTappableViewCell
    {

        public ProgressCell() : base()
        {
            InitializeComponent();
        }

        public void FadeDone()
        {
            // Zero-length animations hide and shrink the icon first, so each call replays the
            // pop-in from nothing.
            DoneIcon.FadeTo(0, 0);
            DoneIcon.ScaleTo(0, 0);

            // Not awaited, so fade and scale run together.
            DoneIcon.FadeTo(1, 300, Easing.SinOut);
            DoneIcon.ScaleTo(1, 400, Easing.BounceOut);
        }

        public void FadeIn()
        {
            OnAppearing();
            View.Opacity = 0;
            View.FadeTo(1, 500, Easing.SinOut);
        }
    }
}
