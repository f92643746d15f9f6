// Stand-in for Xamarin.CommunityToolkit.UI.Views.AvatarView: a plain image view of a fixed size.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    /// <summary>
    /// Shows an image in a square of Size units. Nothing draws it here; the image source is kept.
    /// </summary>
    public class AvatarView : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(AvatarView));

        public static readonly BindableProperty SizeProperty =
            BindableProperty.Create(nameof(Size), typeof(double), typeof(AvatarView), 38.0,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var view = (AvatarView)bindable;
                    view.WidthRequest = view.HeightRequest = (double)newValue;
                });

        public AvatarView()
        {
            WidthRequest = HeightRequest = Size;
        }

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public double Size
        {
            get => (double)GetValue(SizeProperty);
            set => SetValue(SizeProperty, value);
        }
    }
}
