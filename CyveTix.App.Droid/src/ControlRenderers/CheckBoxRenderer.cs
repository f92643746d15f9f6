/*
 * Renders the app's own CheckBox control as a native Android CheckBox and keeps the two in sync in
 * both directions. Changes to the element's IsChecked are pushed to the native box, and taps on
 * the native box flip the element's value. A shared flag marks programmatic updates so the change
 * event they raise is not fed back to the element.
 */
using Android.Content;
using Android.Widget;
using CyveTix.App.Controls;

using Xamarin.Forms.Platform.Android;

using ACheckBox = Android.Widget.CheckBox;
using XFCheckBox = CyveTix.App.Controls.CheckBox;

[assembly: Xamarin.Forms.ExportRenderer(typeof(XFCheckBox), typeof(CyveTix.App.Droid.ControlRenderers.CheckBoxRenderer))]
namespace CyveTix.App.Droid.ControlRenderers
{
    public class CheckBoxRenderer : ViewRenderer<XFCheckBox, ACheckBox>
    {
        private ACheckBox _actualCheckBox;
        private bool _dontFireEvent = false;

        public CheckBoxRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName.Equals("IsChecked") && _actualCheckBox != null)
            {
                _dontFireEvent = true;
                _actualCheckBox.Checked = Element.IsChecked;
                _dontFireEvent = false;
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<XFCheckBox> e)
        {
            base.OnElementChanged(e);
            try
            {
                _actualCheckBox = new ACheckBox(Context);
                _actualCheckBox.Checked = e.NewElement.IsChecked;
                _actualCheckBox.CheckedChange += _actualCheckBox_CheckedChange;
                SetNativeControl(_actualCheckBox);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Flips rather than copies the element's value, so it relies on each native change being a
        /// single toggle; the flag is cleared on every call.
        /// </summary>
        private void _actualCheckBox_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (!_dontFireEvent)
            {
                Element.IsChecked = !Element.IsChecked;
            }

            _dontFireEvent = false;
        }
    }
}
