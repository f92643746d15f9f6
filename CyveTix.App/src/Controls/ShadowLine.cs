using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// A thin shadow under a bar.
    /// </summary>
    public class ShadowLine : BoxView
    {

        public ShadowLine()
        {
            HeightRequest = 2;
            Color = Color.FromRgba(0, 0, 0, 0.1);
        }

    }
}
