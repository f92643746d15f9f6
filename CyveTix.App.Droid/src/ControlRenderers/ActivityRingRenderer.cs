/*
 * Replaces the native control of each ActivityRing with a new Android ProgressBar when an element
 * is attached. The bar is sized from the element's requested width and height when both are given.
 * Its indeterminate spinner is tinted with the ring's ForegroundColor.
 */
using Android.Content;
using Android.Content.Res;
using Android.Widget;
using CyveTix.App.Controls;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CyveTix.App.Controls.ActivityRing), typeof(CyveTix.App.Droid.ControlRenderers.ActivityRingRenderer))]
namespace CyveTix.App.Droid.ControlRenderers
{
    public class ActivityRingRenderer : ActivityIndicatorRenderer
    {
        public ActivityRingRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ActivityIndicator> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                ProgressBar progressBar = new ProgressBar(Context);

                // -1 is the unset default of WidthRequest and HeightRequest, so explicit layout
                // parameters are applied only when both are set.
                if (Element.WidthRequest != -1 && Element.HeightRequest != -1)
                {
                    Android.Views.ViewGroup.LayoutParams layoutParams = 
                        new Android.Views.ViewGroup.LayoutParams((int)Element.WidthRequest, (int)Element.HeightRequest);
                    progressBar.LayoutParameters = layoutParams;
                }

                // The single empty state set matches every view state, so the one color applies
                // whatever state the bar is in.
                ColorStateList colorStateList = new ColorStateList(
                    new[] { new int[0] },
                    new int[] { ((ActivityRing)e.NewElement).ForegroundColor.ToAndroid() });
                progressBar.IndeterminateTintList = colorStateList;

                SetNativeControl(progressBar);
            }
        }
    }
}
