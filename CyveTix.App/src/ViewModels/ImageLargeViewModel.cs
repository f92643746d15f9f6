using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using Xamarin.Forms;

namespace CyveTix.App.ViewModels
{
    /// <summary>
    /// What the large picture viewer shows: one picture, or the pictures at these addresses
    /// starting at SelectedIndex.
    /// </summary>
    public class ImageLargeViewParameter
    {
        public ImageSource Image { get; set; }

        public List<string> ImageLocations { get; set; }

        public int SelectedIndex { get; set; }

        public string Title { get; set; }
    }

    /// <summary>
    /// Shows pictures full screen, one at a time, with previous and next; a tap closes it.
    /// </summary>
    public class ImageLargeViewModel : BasePopupViewModel, IImageLargeViewModel
    {
        private ImageLargeViewParameter _parameter;
        private int _index;

        public ImageLargeViewModel()
        {
            AnalyticsScreenName = "ImageLarge";
            NextCommand = new Command(() => Show(_index + 1));
            PreviousCommand = new Command(() => Show(_index - 1));
            TapCommand = new Command(async () => await Close(true));
        }

        public ImageLargeViewParameter Parameter
        {
            get => _parameter;
            set
            {
                _parameter = value;
                Title = value?.Title;
                if (value?.Image != null)
                {
                    Source = value.Image;
                }
                else
                {
                    Show(value?.SelectedIndex ?? 0);
                }
            }
        }

        public ImageSource Source { get; set; }

        public bool IsLoadingImage { get; set; }

        public Stream LeftIcon => SvgIconLoader.GetStream(CoreIcons.ChevronLeft);

        public Stream RightIcon => SvgIconLoader.GetStream(CoreIcons.ChevronRight);

        public bool PreviousEnabled => _index > 0;

        public bool NextEnabled => _parameter?.ImageLocations != null && _index < _parameter.ImageLocations.Count - 1;

        public ICommand NextCommand { get; }

        public ICommand PreviousCommand { get; }

        public ICommand TapCommand { get; }

        /// <summary>
        /// The location to put in ImageLocations for an attachment's image source. The viewer loads
        /// locations through ImageLoader.LoadImage, which takes the same sources as list cells, so
        /// the source is used as it is.
        /// </summary>
        public static string UrlFromSource(string source)
        {
            return source;
        }

        private void Show(int index)
        {
            var locations = _parameter?.ImageLocations;
            if (locations == null || index < 0 || index >= locations.Count)
            {
                return;
            }

            _index = index;
            IsLoadingImage = true;
            ImageLoader.LoadImage(locations[index], (image, success) =>
            {
                Source = image;
                IsLoadingImage = false;
            });
            OnPropertyChanged(nameof(PreviousEnabled));
            OnPropertyChanged(nameof(NextEnabled));
        }
    }
}
