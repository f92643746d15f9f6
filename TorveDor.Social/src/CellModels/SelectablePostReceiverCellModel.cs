namespace TorveDor.Social.CellModels
{
    using System.IO;
    using CyveTix.App.Constants;
    using CyveTix.App.Controls;
    using CyveTix.App.Helpers;
    using CyveTix.Synergy.Helpers;
    using TorveDor.Social.CellViews;
    using TorveDor.Social.Helpers;
    using TorveDor.Social.Models;
    using Xamarin.Forms;

    /// <summary>
    /// Cell for one person or group that a new post can be sent to, with its picture and a check
    /// mark while it is selected.
    /// </summary>
    public class SelectablePostReceiverCellModel : BaseCellModel<SelectablePostReceiverCellView>
    {
        private bool _selected;
        private ImageSource _image;

        public SelectablePostReceiverCellModel(SocialReceiver receiver)
        {
            Receiver = receiver;
            Name = receiver.Name;
            _selected = receiver.Selected;
            LoadImage();
        }

        public SocialReceiver Receiver { get; }

        public string Name { get; }

        public Stream OKIcon => SvgIconLoader.GetStream(CoreIcons.OK);

        public bool Selected
        {
            get => _selected;
            private set
            {
                if (_selected == value)
                    return;

                _selected = value;
                OnPropertyChanged();
            }
        }

        public ImageSource Image
        {
            get => _image;
            private set
            {
                if (Equals(_image, value))
                    return;

                _image = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Marks the cell, and the receiver it stands for, as picked or not.
        /// </summary>
        public void SetSelected(bool selected)
        {
            Receiver.Selected = selected;
            Selected = selected;
        }

        /// <summary>
        /// People show their employee photo; groups the group picture, when they have one.
        /// </summary>
        private async void LoadImage()
        {
            if (Receiver.Type == SocialReceiverType.employee && Receiver.ResId != 0)
            {
                Image = await ImageLoader.LoadEmployeeImageAsync(Receiver.ResId);
            }
            else if (!string.IsNullOrEmpty(Receiver.GroupImageSource))
            {
                ImageLoader.LoadImage(Receiver.GroupImageSource, (image, isLarge) =>
                {
                    if (image != null)
                        Device.BeginInvokeOnMainThread(() => Image = image);
                });
            }
        }
    }
}
