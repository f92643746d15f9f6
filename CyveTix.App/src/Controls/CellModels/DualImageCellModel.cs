/*
 * Keeps one or two photo sources for a cell, loads them into Image1 and Image2 each time the cell
 * appears, and reports taps through ImageTapped. Each loader callback hands its image to the main
 * thread before setting the bound property. ImageCommand takes a string index and passes the
 * matching photo source to ImageTapped subscribers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using CyveTix.App.Controls.CellViews;
using CyveTix.App.Helpers;
using Xamarin.Forms;

namespace CyveTix.App.Controls.CellModels
{
    public class DualImageCellModel : BaseCellModel<DualImageCellView>
    {
        
        private List<string> _photos;
        private ImageSource _image1;
        private ImageSource _image2;

        public event EventHandler<string> ImageTapped;

        public ImageSource Image1
        {
            get => _image1;
            set
            {
                if (Equals(_image1, value))
                {
                    return;
                }

                _image1 = value;
                OnPropertyChanged(nameof(Image1));
            }
        }

        public ImageSource Image2
        {
            get => _image2;
            set
            {
                if (Equals(_image2, value))
                {
                    return;
                }

                _image2 = value;
                OnPropertyChanged(nameof(Image2));
            }
        }

        public ICommand ImageCommand { get; }

        private void HandleImageCommand(string number)
        {
            // The parameter must be an integer index into _photos: "0" gives the first photo. With
            // only one photo, "1" throws ArgumentOutOfRangeException, and non-numeric text throws
            // FormatException.
            ImageTapped?.Invoke(this, _photos[int.Parse(number)]);
        }

        public DualImageCellModel(string photo1, string photo2) 
        {
            _photos = new List<string>();
            _photos.Add(photo1);
            // photo1 is added even when null, but photo2 only when non-null, so the list holds one
            // or two entries.
            if (photo2 != null)
            {
                _photos.Add(photo2);                
            }

            ImageCommand = new Command<string>(HandleImageCommand);

        }

        public override void OnCellAppearing()
        {
            
            base.OnCellAppearing();
            // Every appearance starts the loads again; the count checks keep a one-photo cell from
            // reading a second entry.
            if (_photos != null && _photos.Count >= 1)
            {
                LoadImage1(_photos[0]);
            }

            if (_photos != null && _photos.Count >= 2)
            {
                LoadImage2(_photos[1]);
            }
        }

        private void LoadImage1(string source)
        {
            CoreImageLoader.LoadImage(source, (image, isLarge) =>
            {
                // A null result leaves the previously shown image in place.
                if (image != null)
                {
                    Device.BeginInvokeOnMainThread(() => Image1 = image);
                }
            });
        }

        private void LoadImage2(string source)
        {
            CoreImageLoader.LoadImage(source, (image, isLarge) =>
            {
                if (image != null)
                {
                    Device.BeginInvokeOnMainThread(() => Image2 = image);
                }
            });
        }
    }
}
