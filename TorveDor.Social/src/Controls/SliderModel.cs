using System;
using System.ComponentModel;
using JetBrains.Annotations;

namespace TorveDor.Social.Controls
{
    /// <summary>
    /// Maps a slider fraction between 0 and 1 onto the whole numbers from Min to Max, stored as
    /// Roll.
    /// </summary>
    public class SliderModel : INotifyPropertyChanged
    {
        private int _min;
        private int _max;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler                SlideValueChanged;

        /// <summary>
        /// Value of the left most position of the Slider bar
        /// </summary>
        public int Min
        {
            get => _min;
            set
            {
                if (_min == value)
                    return;
                _min = value;
                // The fraction is derived from Min, so it changes here even though Roll does not.
                OnPropertyChanged(nameof(SelectedSlideValue));
                OnPropertyChanged(nameof(Min));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Min)));
            }
        }

        /// <summary>
        /// Value of the right most position of the Slider bar
        /// </summary>
        public int Max
        {
            get => _max;
            set
            {
                if (_max == value)
                    return;
                _max = value;
                OnPropertyChanged(nameof(SelectedSlideValue));
                OnPropertyChanged(nameof(Max));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Max)));
            }
        }

        private int roll;

        /// <summary>
        /// Gets the Value the Slider is currently set at.
        /// </summary>
        public int Roll
        {
            get => roll;
            set
            {
                if (roll == value)
                    return;
                roll = value;
                OnPropertyChanged(nameof(SelectedSlideValue));
                OnPropertyChanged(nameof(Roll));
            }
        }

        /// <summary>
        /// Gets or Sets the value between 0 and 1 the Slider is currently set at. 
        /// If you update this value it triggers an event that will trigger a value update.
        /// </summary>
        public double SelectedSlideValue
        {
            // When Max equals Min, this divides by zero in double arithmetic and gives NaN or
            // infinity rather than throwing.
            get => (double) (Roll - Min) / (double)(Max - Min);
            set
            {
                if (SelectedSlideValue == value) return;
                // Rounds to the nearest whole number, with ties going to even. With Min 10 and Max
                // 20, a value of 0.26 gives Roll 13, and the getter then reports 0.3. A value of
                // 0.25 gives 2.5, which rounds to 2, so Roll is 12. Values outside 0 to 1 are not
                // clamped, so Roll can leave the Min to Max range.
                Roll = Min + (int)Math.Round((Max - Min) * value);

                // Raised with null event args, before the property notification.
                SlideValueChanged?.Invoke(this, null);    
                OnPropertyChanged(nameof(SelectedSlideValue));
            }
        }

        [NotifyPropertyChangedInvocator]
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
