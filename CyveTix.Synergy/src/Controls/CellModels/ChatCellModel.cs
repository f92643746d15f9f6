/*
 * Turns one chat message into the bindable state of a chat bubble. The constructor works out
 * everything that stays fixed: which side and colours, the timestamp, the file attachment models,
 * the first linked record and the photo grid layout. Photo bitmaps and the record's preview image
 * load later, in OnCellAppearing, and each loaded image raises a change notice for its own slot
 * only. Taps leave through three events. File attachment taps are relayed from the attachment
 * models, a photo tap carries its index, and "show more" carries the full URL list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.App.Models.Chat;
using CyveTix.App.ViewModels;
using CyveTix.Synergy.Controls.CellViews;
using CyveTix.Synergy.Interfaces;
using Xamarin.Forms;

namespace CyveTix.Synergy.Controls.CellModels
{
    /// <summary>
    /// One message of a chat room: the user's own messages on the right in their colour, others'
    /// on the left. It shows the text, the attached files, the first linked record and up to four
    /// photos; a fifth photo or more adds a "show more" tile over the fourth.
    /// </summary>
    public class ChatCellModel : BaseCellModel<ChatCell>
    {
        /// <summary>
        /// Only the first four photo URLs are ever loaded or shown. _images[i] caches the bitmap
        /// for slot i and stays null until that slot's load callback runs.
        /// </summary>
        private const int MaxImages = 4;
        private readonly ImageSource[] _images = new ImageSource[MaxImages];
        /// <summary>
        /// Holds the first attachment that is neither a file nor a photo. When there is none it
        /// stays null, and the record section stays hidden.
        /// </summary>
        private readonly ChatAttachment _entity;
        private ImageSource _imageSource;

        public event Action<ImageLargeViewParameter> ImageTapped;
        public event Action<ChatAttachment> AttachmentTapped;
        public event Action<List<string>> ShowMoreImagesTapped;

        public ChatCellModel(ChatMessage chatMessage, IApplicationInfo applicationInfo)
        {
            ChatMessage = chatMessage;
            // A message is the user's own when its creator id equals the signed-in user's resource
            // id. Own messages align to the end and use the "me" colours.
            var isMe = chatMessage.CreatorId == applicationInfo.UserInfo?.ResourceId;
            var resources = Application.Current.Resources;

            Position = isMe ? LayoutOptions.End : LayoutOptions.Start;
            // The colour keys must exist in the application's resource dictionary as Color values,
            // or the lookup or the cast throws.
            UserColor = (Color)resources[isMe ? "ChatMeColor" : "ChatNotMeColor"];
            TextForegroundColor = (Color)resources[isMe ? "ChatMeForeground" : "NeutralSuperDark"];
            Message = chatMessage.Text;
            IsTextVisible = !string.IsNullOrWhiteSpace(chatMessage.Text);
            var time = chatMessage.CreatedDate.ToString("g", CultureInfo.CurrentCulture);
            // Own messages and messages with a blank creator name show only the time; all others
            // show "Name - time" in the current culture's short format.
            TimeStamp = isMe || string.IsNullOrWhiteSpace(chatMessage.CreatorName) ? time : chatMessage.CreatorName + " - " + time;

            // A message with no attachments list is treated as having none, so the queries below
            // always run.
            var attachments = chatMessage.Attachments ?? new List<ChatAttachment>();
            Attachments = attachments.Where(a => a.Type == ChatAttachmentType.Attachment).Select(a =>
            {
                var model = new ChatAttachmentModel(a, isMe);
                // Each file attachment's own tap event is relayed through this cell's
                // AttachmentTapped, so a listener subscribes in one place for both files and the
                // linked record.
                model.AttachmentTapped += attachment => AttachmentTapped?.Invoke(attachment);
                return model;
            }).ToList();

            _entity = attachments.FirstOrDefault(a => a.Type != ChatAttachmentType.Attachment && a.Type != ChatAttachmentType.Photo);
            if (_entity != null)
            {
                IsEntityVisible = true;
                EntityTitle = _entity.Title;
                EntityDescription = _entity.Description;
                // A Document record gets the document icon; any other record type gets the link
                // icon.
                EntityIcon = SvgIconLoader.GetStream(_entity.Type == ChatAttachmentType.Document ? CoreIcons.Document : CoreIcons.Link);
                // The record's preview image replaces the icon only when it has an image URL;
                // exactly one of the two is visible.
                IsEntityImageVisible = !string.IsNullOrWhiteSpace(_entity.ImageUrl);
                IsEntityIconVisible = !IsEntityImageVisible;
            }

            Images = chatMessage.Images ?? new List<string>();
            var shown = Math.Min(Images.Count, MaxImages);
            IsImageVisible = shown > 0;
            // A single photo is tall (270) and fitted whole. Two to four photos share a 120-high
            // row and are cropped to fill. Image1Aspect is the only aspect that changes.
            ImageHeight = shown == 1 ? 270 : 120;
            Image1Aspect = shown == 1 ? Aspect.AspectFit : Aspect.AspectFill;
            IsShowMoreVisible = Images.Count > MaxImages;
            // Without ViewAllText, the tile counts the photos it hides, including the fourth photo
            // that it covers. For example, 7 photos give 7 − 4 + 1, which shows as "+4".
            ShowMoreText = string.IsNullOrEmpty(chatMessage.ViewAllText) ? "+" + (Images.Count - MaxImages + 1) : chatMessage.ViewAllText;

            // The command parameter is the 1-based slot number as a string, "1" to "4".
            ImageCommand = new Command<string>(HandleImageCommand);
            ShowMoreCommand = new Command(() => ShowMoreImagesTapped?.Invoke(Images));
            AttachmentTappedCommand = new Command(() => AttachmentTapped?.Invoke(_entity));
        }

        public ChatMessage ChatMessage { get; }

        /// <summary>
        /// Null for a message that was posted from this screen and has not come back from the
        /// server yet.
        /// </summary>
        public string Id
        {
            // Reads and writes go through to the wrapped message, so setting Id here changes
            // ChatMessage.Id itself.
            get => ChatMessage.Id;
            set => ChatMessage.Id = value;
        }

        public LayoutOptions Position { get; }
        public Color UserColor { get; }
        public Color TextForegroundColor { get; }
        public string Message { get; }
        public bool IsTextVisible { get; }
        public string TimeStamp { get; }

        public List<ChatAttachmentModel> Attachments { get; }

        public bool IsEntityVisible { get; }
        public bool IsEntityIconVisible { get; }
        public bool IsEntityImageVisible { get; }
        public Stream EntityIcon { get; }
        public string EntityTitle { get; }
        public string EntityDescription { get; }
        public ICommand AttachmentTappedCommand { get; }

        public ImageSource ImageSource
        {
            get => _imageSource;
            private set => Set(ref _imageSource, value);
        }

        public List<string> Images { get; }
        public bool IsImageVisible { get; }
        public double ImageHeight { get; }
        public Aspect Image1Aspect { get; }
        public bool IsShowMoreVisible { get; }
        public string ShowMoreText { get; }
        public ICommand ImageCommand { get; }
        public ICommand ShowMoreCommand { get; }

        public ImageSource Image1 => _images[0];
        public ImageSource Image2 => _images[1];
        public ImageSource Image3 => _images[2];
        public ImageSource Image4 => _images[3];

        /// <summary>
        /// These flags follow the URL count, not the loaded bitmaps, so a slot is visible while its
        /// image is still null.
        /// </summary>
        public bool IsImage1Visible => Images.Count > 0;
        public bool IsImage2Visible => Images.Count > 1;
        public bool IsImage3Visible => Images.Count > 2;
        public bool IsImage4Visible => Images.Count > 3;

        // The photos share one row, one column each; unused columns take no room.
        public GridLength Col1Width => ColumnWidth(0);
        public GridLength Col2Width => ColumnWidth(1);
        public GridLength Col3Width => ColumnWidth(2);
        public GridLength Col4Width => ColumnWidth(3);

        public int Image1Row => 0;
        public int Image2Row => 0;
        public int Image3Row => 0;
        public int Image4Row => 0;
        public int Image1Col => 0;
        public int Image2Col => 1;
        public int Image3Col => 2;
        public int Image4Col => 3;

        /// <summary>
        /// Used columns take 1* and the rest take 0 absolute. For example, 2 photos give 1*, 1*, 0,
        /// 0, so each of the two takes half the width.
        /// </summary>
        private GridLength ColumnWidth(int column) => Images.Count > column ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute);

        /// <summary>
        /// The pictures are loaded when the cell first shows, not when the room is read.
        /// </summary>
        public override void OnCellAppearing()
        {
            base.OnCellAppearing();
            // Only slots with no cached image start a load, so a cell that appears again does not
            // fetch photos it already holds. A slot whose load is still running is also null, so
            // appearing again meanwhile starts another load for it.
            for (var i = 0; i < Math.Min(Images.Count, MaxImages); i++)
            {
                if (_images[i] == null)
                {
                    // Copying i gives each callback its own slot. The callback stores the image
                    // whatever ok says, then raises "Image1" to "Image4" so that only that binding
                    // refreshes.
                    var index = i;
                    ImageLoader.LoadImage(Images[index], (image, ok) =>
                    {
                        _images[index] = image;
                        OnPropertyChanged(new PropertyChangedEventArgs("Image" + (index + 1)));
                    });
                }
            }

            // The record preview loads at most until ImageSource is set; assigning it through Set
            // raises the change notice for the binding.
            if (IsEntityImageVisible && ImageSource == null)
            {
                ImageLoader.LoadImage(_entity.ImageUrl, (image, ok) => ImageSource = image);
            }
        }

        private void HandleImageCommand(string number)
        {
            // "1" maps to index 0. The image passed along is the cached one, so it is null if that
            // slot has not finished loading.
            var index = int.Parse(number, CultureInfo.InvariantCulture) - 1;
            ImageTapped?.Invoke(new ImageLargeViewParameter { Image = _images[index], ImageLocations = Images, SelectedIndex = index });
        }

        /// <summary>
        /// Always assigns and notifies, even when the value is unchanged; the property name is
        /// taken from the calling member.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
    }
}
