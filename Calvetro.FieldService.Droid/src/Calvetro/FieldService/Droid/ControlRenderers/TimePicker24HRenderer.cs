/*
 * Shows a Xamarin.Forms TimePicker on Android as a read-only EditText that displays the time in
 * 24-hour hh:mm form. A tap or a gain of focus opens a 24-hour TimePickerDialog. The renderer,
 * registered for every TimePicker, receives the chosen time in OnTimeSet and writes it back to the
 * Forms element. Element property changes keep the text in step with the element.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TimePicker = Xamarin.Forms.TimePicker;
using View = Android.Views.View;
using TimePicker24HRenderer = Calvetro.FieldService.Droid.ControlRenderers.TimePicker24HRenderer;

[assembly: ExportRenderer(typeof(TimePicker), typeof(TimePicker24HRenderer))]
namespace Calvetro.FieldService.Droid.ControlRenderers
{
    public class TimePicker24HRenderer : ViewRenderer<TimePicker, EditText>, TimePickerDialog.IOnTimeSetListener
    {
        private Context _context;
        private TimePicker _picker;
        private EditText _editText;
        public TimePicker24HRenderer(Context context) : base(context)
        {
            _context = context;
        }
        TimePickerDialog dialog;
        /// <summary>
        /// Builds the native control only when a new element is attached, and remembers that
        /// element in _picker for the later handlers.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<TimePicker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                _picker = e.NewElement;
                _editText = new EditText(_context);
                _editText.Click += Control_Click;
                // For a TimeSpan, hh is the hours component from 0 to 23, so 14:05 shows as
                // "14:05".
                _editText.Text = _picker.Time.ToString(@"hh\:mm");
                // With no key listener the keyboard cannot edit the text, so the dialog is the
                // only way to change it.
                _editText.KeyListener = null;
                // A tap that only moves focus to the field may not raise Click, so gaining focus
                // also opens the dialog.
                _editText.FocusChange += Control_FocusChange;
                _editText.SetBackground(null);
                _editText.TextSize = 14;
                // The indexer needs a "NeutralSuperDark" entry in the application resources that
                // holds a Color, or this line throws.
                _editText.SetTextColor(((Color)Xamarin.Forms.Application.Current.Resources["NeutralSuperDark"]).ToAndroid());
                SetNativeControl(_editText);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName.Equals("Time"))
            {
                _editText.Text = _picker.Time.ToString(@"hh\:mm");
            }
        }

        private void Control_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if (e.HasFocus)
            {
                ShowTimePicker();
            }
        }

        private void Control_Click(object sender, EventArgs e)
        {
            ShowTimePicker();
        }

        private void ShowTimePicker()
        {
            if (dialog == null)
            {
                // Built on the first show with the element's time at that moment, then reused for
                // every later show.
                dialog = new TimePickerDialog(_context, this, _picker.Time.Hours, _picker.Time.Minutes, true);
            }
            dialog.Show();
        }

        public void OnTimeSet(global::Android.Widget.TimePicker view, int hourOfDay, int minute)
        {
            var newTime = new TimeSpan(hourOfDay, minute, 0);
            // Setting TimeProperty also raises the property change that OnElementPropertyChanged
            // handles.
            Element.SetValue(TimePicker.TimeProperty, newTime);
            Control.Text = (newTime.ToString(@"hh\:mm"));
        }
    }
}
