/*
 * Shows a list of image locations as rows of two cells and opens the large image viewer when one
 * is tapped. Setting Parameter rebuilds Photos from scratch and wires each row's tap event to
 * OpenImage. OpenImage passes the whole list, the tapped position and the title to the viewer.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Controls.CellModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;

namespace CyveTix.App.ViewModels
{
    /// <summary>
    /// The pictures at the given addresses, two to a row; a tapped picture opens large.
    /// </summary>
    public class ImageGalleryViewModel : BasePopupViewModel, IImageGalleryViewModel
    {
        private readonly INavigationService _navigationService;
        private List<string> _parameter;

        public ImageGalleryViewModel(INavigationService navigationService)
        {
            AnalyticsScreenName = "ImageGallery";
            _navigationService = navigationService;
        }

        public List<string> Parameter
        {
            get => _parameter;
            set
            {
                // Null becomes an empty list, so Photos is then an empty collection rather than
                // null.
                _parameter = value ?? new List<string>();
                var rows = new ObservableCollection<DualImageCellModel>();
                for (var i = 0; i < _parameter.Count; i += 2)
                {
                    // An odd count leaves the last row with a null second location; five images
                    // give rows (0,1), (2,3), (4,null).
                    var row = new DualImageCellModel(_parameter[i], _parameter.ElementAtOrDefault(i + 1));
                    row.ImageTapped += (sender, location) => OpenImage(location);
                    rows.Add(row);
                }
                Photos = rows;
            }
        }

        public ObservableCollection<DualImageCellModel> Photos { get; private set; }

        public ICommand TapCommand { get; set; }

        private void OpenImage(string location)
        {
            // IndexOf returns the first match, so with duplicate locations the viewer opens at the
            // first copy.
            _navigationService.ShowTransparentFlyout<IImageLargeViewModel>(new ImageLargeViewParameter
            {
                ImageLocations = _parameter,
                SelectedIndex = _parameter.IndexOf(location),
                Title = Title
            });
        }
    }
}
