using System;
using CyveTix.App.Helpers;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DayControl : ContentView
    {
        /// <summary>
        /// Read by SetColors to choose the number color, and changed only through IsSelected.
        /// </summary>
        private bool _isSelected;
        /// <summary>
        /// Set by SetDate and compared with DateTime.Today on each SetColors call.
        /// </summary>
        private DateTime _date;
        
        /// <summary>
        /// Leaves the XAML content unbuilt; SetDate builds it.
        /// </summary>
        public DayControl()
        {
        }

        /// <summary>
        /// InitializeComponent runs here, not in the constructor, so NameLabel and NumberLabel are
        /// null until SetDate is called; setting IsSelected before then reaches SetColors and
        /// throws. The content is built on the first call only; a later call changes the date.
        /// </summary>
        public void SetDate(DateTime date)
        {
            if (NameLabel == null)
            {
                InitializeComponent();
            }
            
            _date = date;
            NameLabel.Text = _date.ShortDayName();
            NumberLabel.Text = _date.Day.ToString();

            // Recolors so that a reused control shows whether the new date is today.
            SetColors();
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // An unchanged value raises no PropertyChanged and skips recoloring.
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                OnPropertyChanged();
                SetColors();
            }
        }

        /// <summary>
        /// Today is read at call time, so the colors stay as they are across midnight until the
        /// next SetDate or IsSelected change. A missing resource key or a non-Color value makes the
        /// lookup or the cast throw.
        /// </summary>
        private void SetColors()
        {
            NameLabel.TextColor = DateHelper.IsSameDay(_date, DateTime.Today)
                ? (Color)Application.Current.Resources["BlueMedium"]
                : (Color)Application.Current.Resources["NeutralDark"];
            
            // Selection wins over today: a selected today gets YellowGreen, an unselected today
            // gets BlueMedium, and any other day gets NeutralDark. NameLabel ignores selection.
            NumberLabel.TextColor = IsSelected
                ? Color.YellowGreen
                : DateHelper.IsSameDay(_date, DateTime.Today)
                    ? (Color)Application.Current.Resources["BlueMedium"]
                    : (Color)Application.Current.Resources["NeutralDark"];
        }

        private void SKCanvasView_OnPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            var canvas = args.Surface.Canvas;
            // Clearing first keeps earlier frames from showing under the new circle.
            canvas.Clear();

            var paint = new SkiaSharp.SKPaint
            {
                Style = SkiaSharp.SKPaintStyle.StrokeAndFill,
                Color = SkiaSharp.SKColor.Parse("#FF1174B5")
            };
                
            // The coordinates and radius are in surface pixels, so the circle's size does not
            // scale with screen density.
            canvas.DrawCircle(10, 10, 5, paint);
        }
    }
}
