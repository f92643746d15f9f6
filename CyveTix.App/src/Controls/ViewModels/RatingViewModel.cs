/*
 * Keeps a rating and exposes five star images, one per position; a star shows the star icon when
 * its position is at most the rating and shows nothing otherwise.
 */
using System.IO;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls.Views;
using CyveTix.App.Helpers;
using Xamarin.Forms;

namespace CyveTix.App.Controls.ViewModels
{
    /// <summary>
    /// A rating of one to five stars; tapping a star sets the rating to it.
    /// </summary>
    public class RatingViewModel : BaseUserControl<RatingView>
    {
        private int _rating;

        public RatingViewModel()
        {
            // Each star passes its number as text, so tapping the third star sends "3" and sets a
            // rating of 3.
            StarCommand = new Command<string>(star => Rating = int.Parse(star));
        }

        public ICommand StarCommand { get; }

        public int Rating
        {
            get => _rating;
            set
            {
                // All five stars depend on the rating, so a change is raised for each of them;
                // moving from 4 to 2, for example, blanks Star3 and Star4.
                _rating = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Star1));
                OnPropertyChanged(nameof(Star2));
                OnPropertyChanged(nameof(Star3));
                OnPropertyChanged(nameof(Star4));
                OnPropertyChanged(nameof(Star5));
            }
        }

        public Stream Star1 => GetStar(1);

        public Stream Star2 => GetStar(2);

        public Stream Star3 => GetStar(3);

        public Stream Star4 => GetStar(4);

        public Stream Star5 => GetStar(5);


        /// <summary>
        /// A rating of 0 shows no stars, and a rating above five fills all five.
        /// </summary>
        private Stream GetStar(int star) => star <= _rating ? SvgIconLoader.GetStream(CoreIcons.Star) : null;

    }
}
