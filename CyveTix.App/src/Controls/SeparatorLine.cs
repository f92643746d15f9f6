/*
 * A BoxView sized as a thin rule: the SeparatorColor resource gives its color, and Direction
 * decides which side is one unit thick.
 */
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// A one-unit line between views, horizontal unless Direction is Vertical.
    /// </summary>
    public class SeparatorLine : BoxView
    {
        public static readonly BindableProperty DirectionProperty = BindableProperty.Create(nameof(Direction), typeof(StackOrientation), typeof(SeparatorLine), StackOrientation.Horizontal, propertyChanged: (b, o, n) => ((SeparatorLine)b).ApplyDirection());

        public StackOrientation Direction
        {
            get => (StackOrientation)GetValue(DirectionProperty);
            set => SetValue(DirectionProperty, value);
        }

        public SeparatorLine()
        {
            SetDynamicResource(ColorProperty, "SeparatorColor");
            // Called here because the change callback does not run for the default Horizontal
            // value.
            ApplyDirection();
        }

        private void ApplyDirection()
        {
            if (Direction == StackOrientation.Vertical)
            {
                WidthRequest = 1;
                // A value of -1 clears the request on the long side, so the layout decides that
                // length.
                HeightRequest = -1;
            }
            else
            {
                HeightRequest = 1;
                WidthRequest = -1;
            }
        }

    }
}
