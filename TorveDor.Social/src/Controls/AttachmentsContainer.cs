/*
 * Holds the bindable state for a view that shows a post's attached photos and other files: four
 * photo slots with their source, visibility, grid row and column, the widths of four grid columns,
 * a "show more" label and a list of file attachments. The constructor reads the attachment object
 * once, picks an image height from the device idiom and the photo count, creates the commands and
 * copies the file attachments. InitializeImages then asks the loader for small images and lays out
 * one to four photos, and ReloadImages asks for full-size ones into the same slots. Every loader
 * result comes back through ImageLoaded, which caches each slot's large image so a small result
 * arriving later cannot replace it. The commands only raise the tap events, so the host decides
 * what a tap does.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels;
using TorveDor.Social.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Social.Controls
{
    /// <summary>
    /// Every property setter returns early when the value is unchanged, so PropertyChanged fires
    /// only on a real change. Images use object.Equals, strings use ordinal comparison and
    /// GridLength uses the default equality comparer.
    /// </summary>
    public class AttachmentsContainer : BaseUserControl
    {
        /// <summary>
        /// Null when the constructor receives a BaseSocialAttachedObject of another type. The
        /// commands and image methods rely on it being non-null, which the ImageIsVisible and
        /// OtherAttachmentIsVisible checks give them.
        /// </summary>
        private readonly SocialAttachedAttachments _attachments;
        /// <summary>
        /// Starting value of ImageHeight. The constructor replaces it whenever the attachment
        /// object has the expected type.
        /// </summary>
        private const int _idealImageHeight = 270;
        private int attachmentsHeight;
        private bool attachmentSeparatorVisible;
        /// <summary>
        /// Large-image cache for slot 1, set only when a large result arrives. It is non-null once
        /// a full-size image has been applied, so ImageLoaded ignores any small result that arrives
        /// afterwards and ReloadImages reuses the image instead of loading it again.
        /// </summary>
        private ImageSource image1Loaded;
        private ImageSource image2Loaded;
        private ImageSource image3Loaded;
        private ImageSource image4Loaded;
        /// <summary>
        /// Source bound to slot 1. It may hold a small or a large image, depending on which loader
        /// result was applied last.
        /// </summary>
        private ImageSource image;
        private ImageSource image2;
        private ImageSource image3;
        private ImageSource image4;
        /// <summary>
        /// AspectFill crops to fill the cell. Only the one-photo layout switches slot 1 to
        /// AspectFit.
        /// </summary>
        private Aspect image1Aspect = Aspect.AspectFill;
        private Aspect image2Aspect = Aspect.AspectFill;
        private Aspect image3Aspect = Aspect.AspectFill;
        private Aspect image4Aspect = Aspect.AspectFill;
        private bool imageIsVisible;
        private bool otherAttachmentIsVisible;
        private bool image1Visible;
        private bool image2Visible;
        private bool image3Visible;
        private bool image4Visible;
        private int image1Row;
        private int image2Row;
        private int image3Row;
        private int image4Row;
        private int image1Col;
        private int image2Col;
        private int image3Col;
        private int image4Col;
        /// <summary>
        /// The column widths start at zero, so every grid column stays collapsed until
        /// InitializeImages sets star widths for the photos in use.
        /// </summary>
        private GridLength col1Width = new GridLength(0);
        private GridLength col2Width = new GridLength(0);
        private GridLength col3Width = new GridLength(0);
        private GridLength col4Width = new GridLength(0);
        private int imageHeight = _idealImageHeight;
        private string attachment1FileName;
        private string attachment1FileSize;
        private ObservableCollection<SocialAttachedAttachment> attachments;
        private string showMoreText;
        private bool showMoreVisible;

        /// <summary>
        /// Height in pixels of the file attachment list. The constructor sets it to 44 per
        /// attachment, e.g. 3 attachments give 132.
        /// </summary>
        public int AttachmentsHeight
        {
            get { return attachmentsHeight; }
            set
            {
                if (attachmentsHeight == value)
                {
                    return;
                }

                attachmentsHeight = value;

                OnPropertyChanged(nameof(AttachmentsHeight));
            }
        }

        public bool AttachmentSeparatorVisible
        {
            get { return attachmentSeparatorVisible; }
            set
            {
                if (attachmentSeparatorVisible == value)
                {
                    return;
                }

                attachmentSeparatorVisible = value;

                OnPropertyChanged(nameof(AttachmentSeparatorVisible));
            }
        }

        public ImageSource Image
        {
            get { return image; }
            set
            {
                if (object.Equals(image, value))
                {
                    return;
                }

                image = value;

                OnPropertyChanged(nameof(Image));
            }
        }

        public ImageSource Image2
        {
            get { return image2; }
            set
            {
                if (object.Equals(image2, value))
                {
                    return;
                }

                image2 = value;

                OnPropertyChanged(nameof(Image2));
            }
        }

        public ImageSource Image3
        {
            get { return image3; }
            set
            {
                if (object.Equals(image3, value))
                {
                    return;
                }

                image3 = value;

                OnPropertyChanged(nameof(Image3));
            }
        }

        public ImageSource Image4
        {
            get { return image4; }
            set
            {
                if (object.Equals(image4, value))
                {
                    return;
                }

                image4 = value;

                OnPropertyChanged(nameof(Image4));
            }
        }

        public Aspect Image1Aspect
        {
            get { return image1Aspect; }
            set
            {
                if (image1Aspect == value)
                {
                    return;
                }

                image1Aspect = value;

                OnPropertyChanged(nameof(Image1Aspect));
            }
        }

        public Aspect Image2Aspect
        {
            get { return image2Aspect; }
            set
            {
                if (image2Aspect == value)
                {
                    return;
                }

                image2Aspect = value;

                OnPropertyChanged(nameof(Image2Aspect));
            }
        }

        public Aspect Image3Aspect
        {
            get { return image3Aspect; }
            set
            {
                if (image3Aspect == value)
                {
                    return;
                }

                image3Aspect = value;

                OnPropertyChanged(nameof(Image3Aspect));
            }
        }

        public Aspect Image4Aspect
        {
            get { return image4Aspect; }
            set
            {
                if (image4Aspect == value)
                {
                    return;
                }

                image4Aspect = value;

                OnPropertyChanged(nameof(Image4Aspect));
            }
        }

        public bool ImageIsVisible
        {
            get { return imageIsVisible; }
            set
            {
                if (imageIsVisible == value)
                {
                    return;
                }

                imageIsVisible = value;

                OnPropertyChanged(nameof(ImageIsVisible));
            }
        }

        public bool OtherAttachmentIsVisible
        {
            get { return otherAttachmentIsVisible; }
            set
            {
                if (otherAttachmentIsVisible == value)
                {
                    return;
                }

                otherAttachmentIsVisible = value;

                OnPropertyChanged(nameof(OtherAttachmentIsVisible));
            }
        }

        public bool Image1Visible
        {
            get { return image1Visible; }
            set
            {
                if (image1Visible == value)
                {
                    return;
                }

                image1Visible = value;

                OnPropertyChanged(nameof(Image1Visible));
            }
        }

        public bool Image2Visible
        {
            get { return image2Visible; }
            set
            {
                if (image2Visible == value)
                {
                    return;
                }

                image2Visible = value;

                OnPropertyChanged(nameof(Image2Visible));
            }
        }

        public bool Image3Visible
        {
            get { return image3Visible; }
            set
            {
                if (image3Visible == value)
                {
                    return;
                }

                image3Visible = value;

                OnPropertyChanged(nameof(Image3Visible));
            }
        }

        public bool Image4Visible
        {
            get { return image4Visible; }
            set
            {
                if (image4Visible == value)
                {
                    return;
                }

                image4Visible = value;

                OnPropertyChanged(nameof(Image4Visible));
            }
        }

        public int Image1Row
        {
            get { return image1Row; }
            set
            {
                if (image1Row == value)
                {
                    return;
                }

                image1Row = value;

                OnPropertyChanged(nameof(Image1Row));
            }
        }

        public int Image2Row
        {
            get { return image2Row; }
            set
            {
                if (image2Row == value)
                {
                    return;
                }

                image2Row = value;

                OnPropertyChanged(nameof(Image2Row));
            }
        }

        public int Image3Row
        {
            get { return image3Row; }
            set
            {
                if (image3Row == value)
                {
                    return;
                }

                image3Row = value;

                OnPropertyChanged(nameof(Image3Row));
            }
        }

        public int Image4Row
        {
            get { return image4Row; }
            set
            {
                if (image4Row == value)
                {
                    return;
                }

                image4Row = value;

                OnPropertyChanged(nameof(Image4Row));
            }
        }

        public int Image1Col
        {
            get { return image1Col; }
            set
            {
                if (image1Col == value)
                {
                    return;
                }

                image1Col = value;

                OnPropertyChanged(nameof(Image1Col));
            }
        }

        public int Image2Col
        {
            get { return image2Col; }
            set
            {
                if (image2Col == value)
                {
                    return;
                }

                image2Col = value;

                OnPropertyChanged(nameof(Image2Col));
            }
        }

        public int Image3Col
        {
            get { return image3Col; }
            set
            {
                if (image3Col == value)
                {
                    return;
                }

                image3Col = value;

                OnPropertyChanged(nameof(Image3Col));
            }
        }

        public int Image4Col
        {
            get { return image4Col; }
            set
            {
                if (image4Col == value)
                {
                    return;
                }

                image4Col = value;

                OnPropertyChanged(nameof(Image4Col));
            }
        }

        public GridLength Col1Width
        {
            get { return col1Width; }
            set
            {
                if (EqualityComparer<GridLength>.Default.Equals(col1Width, value))
                {
                    return;
                }

                col1Width = value;

                OnPropertyChanged(nameof(Col1Width));
            }
        }

        public GridLength Col2Width
        {
            get { return col2Width; }
            set
            {
                if (EqualityComparer<GridLength>.Default.Equals(col2Width, value))
                {
                    return;
                }

                col2Width = value;

                OnPropertyChanged(nameof(Col2Width));
            }
        }

        public GridLength Col3Width
        {
            get { return col3Width; }
            set
            {
                if (EqualityComparer<GridLength>.Default.Equals(col3Width, value))
                {
                    return;
                }

                col3Width = value;

                OnPropertyChanged(nameof(Col3Width));
            }
        }

        public GridLength Col4Width
        {
            get { return col4Width; }
            set
            {
                if (EqualityComparer<GridLength>.Default.Equals(col4Width, value))
                {
                    return;
                }

                col4Width = value;

                OnPropertyChanged(nameof(Col4Width));
            }
        }

        public int ImageHeight
        {
            get { return imageHeight; }
            set
            {
                if (imageHeight == value)
                {
                    return;
                }

                imageHeight = value;

                OnPropertyChanged(nameof(ImageHeight));
            }
        }

        public string Attachment1FileName
        {
            get { return attachment1FileName; }
            set
            {
                if (string.Equals(attachment1FileName, value, StringComparison.Ordinal))
                {
                    return;
                }

                attachment1FileName = value;

                OnPropertyChanged(nameof(Attachment1FileName));
            }
        }

        public string Attachment1FileSize
        {
            get { return attachment1FileSize; }
            set
            {
                if (string.Equals(attachment1FileSize, value, StringComparison.Ordinal))
                {
                    return;
                }

                attachment1FileSize = value;

                OnPropertyChanged(nameof(Attachment1FileSize));
            }
        }

        /// <summary>
        /// Replaced as a whole by ReloadAttachments, which raises one PropertyChanged for the new
        /// collection. Items added after that are announced through the collection's own change
        /// notifications.
        /// </summary>
        public ObservableCollection<SocialAttachedAttachment> Attachments
        {
            get { return attachments; }
            set
            {
                if (object.Equals(attachments, value))
                {
                    return;
                }

                attachments = value;

                OnPropertyChanged(nameof(Attachments));
            }
        }

        public string ShowMoreText
        {
            get { return showMoreText; }
            set
            {
                if (string.Equals(showMoreText, value, StringComparison.Ordinal))
                {
                    return;
                }

                showMoreText = value;

                OnPropertyChanged(nameof(ShowMoreText));
            }
        }

        public bool ShowMoreVisible
        {
            get { return showMoreVisible; }
            set
            {
                if (showMoreVisible == value)
                {
                    return;
                }

                showMoreVisible = value;

                OnPropertyChanged(nameof(ShowMoreVisible));
            }
        }

        /// <summary>
        /// Raised with the attachment the user tapped, which is one of the copies made in
        /// ReloadAttachments.
        /// </summary>
        public event EventHandler<SocialAttachedAttachment> AttachmentTapped;

        /// <summary>
        /// Receives the source Photos list itself, including the photos beyond the first four.
        /// </summary>
        public event EventHandler<List<SocialAttachedPhoto>> ShowMoreTapped;

        /// <summary>
        /// The parameter carries the URLs of all photos and the zero-based index of the tapped one.
        /// </summary>
        public event EventHandler<ImageLargeViewParameter> ImageTapped;

        /// <summary>
        /// A Command&lt;string&gt; whose parameter is the 1-based slot number as text, e.g. "1" to
        /// "4". It stays null when the constructor gets an object of another type.
        /// </summary>
        public ICommand ImageCommand { get; }

        public ICommand AttachmentOtherCommand { get; }

        public ICommand ShowMoreCommand { get; }

        /// <summary>
        /// Passes the whole photo list to the ShowMoreTapped subscribers without changing it.
        /// </summary>
        public void HandleShowMoreCommand()
        {
            ShowMoreTapped?.Invoke(this, _attachments.Photos);
        }

        /// <summary>
        /// Turns the slot number into a zero-based index, e.g. "3" gives 2. int.Parse throws on
        /// text that is not an integer. The URL list covers every photo in source order, not only
        /// the four shown, so the index points at the same photo that the tapped slot displays.
        /// </summary>
        public void HandleImageCommand(string number)
        {
            var index = int.Parse(number) - 1;
            var imageLocations = new List<string>();
            foreach (var attached in _attachments.Photos)
            {
                // Each photo's src is turned into a URL by ImageLargeViewModel.UrlFromSource, so
                // the list holds one entry per photo.
                imageLocations.Add(ImageLargeViewModel.UrlFromSource(attached.src));
            }

            ImageTapped?.Invoke(this, new ImageLargeViewParameter()
            {
                SelectedIndex = index,
                ImageLocations = imageLocations
            });
        }

        /// <summary>
        /// Forwards the attachment given as the command parameter, unchanged, to the
        /// AttachmentTapped subscribers.
        /// </summary>
        public void HandleAttachmentCommand(SocialAttachedAttachment att)
        {
            AttachmentTapped?.Invoke(this, att);
        }

        /// <summary>
        /// Accepts any BaseSocialAttachedObject but uses only SocialAttachedAttachments. With
        /// isFromFeed true the file attachment list stays hidden and empty. viewAllText replaces
        /// the translated "show all" label.
        /// </summary>
        public AttachmentsContainer(BaseSocialAttachedObject attachments, bool isFromFeed, string viewAllText = null)
        {
            _attachments = attachments as SocialAttachedAttachments;
            if (_attachments != null)
            {
                // Picks the height per photo slot. On a phone, 4 or more photos give 100 and 1 to
                // 3 give 270. On any other idiom the values are 200 and 540. The smaller heights
                // go with the layouts that put four photos in one view.
                if (Device.Idiom.Equals(TargetIdiom.Phone))
                {
                    ImageHeight = _attachments.Photos.Count > 3 ? 100 : 270;
                }
                else
                {
                    ImageHeight = _attachments.Photos.Count > 3 ? 200 : 540;
                }

                // The commands are created only here, so with an object of another type
                // ImageCommand, ShowMoreCommand and AttachmentOtherCommand stay null.
                ImageCommand = new Command<string>(HandleImageCommand);
                ShowMoreCommand = new Command(HandleShowMoreCommand);
                AttachmentOtherCommand = new Command<SocialAttachedAttachment>(HandleAttachmentCommand);
                // ImageIsVisible is the gate for InitializeImages and ReloadImages, which index
                // into Photos only while it is true.
                ImageIsVisible = _attachments.Photos.Count > 0;
                // The file list is built and sized only for a non-feed view that has attachments.
                // Otherwise Attachments stays null and AttachmentsHeight stays 0.
                OtherAttachmentIsVisible = !isFromFeed && _attachments.Attachments.Count > 0;
                if (OtherAttachmentIsVisible)
                {
                    AttachmentsHeight = _attachments.Attachments.Count * 44;
                    ReloadAttachments();
                    AttachmentSeparatorVisible = _attachments.Attachments.Count > 0;
                }

                // The placeholder "number" is replaced in the caller's viewAllText as well, at
                // every place it occurs. For example, 7 photos turn "Show all number images" into
                // "Show all 7 images".
                ShowMoreText = viewAllText ?? Translator.TranslateToDo("Show all number images");
                ShowMoreText = ShowMoreText.Replace("number", _attachments.Photos.Count.ToString());
            }
            else
            {
                // With no usable attachment object both flags stay false, so the image methods
                // return at once and do not touch the null _attachments.
                ImageIsVisible = false;
                OtherAttachmentIsVisible = false;
            }
        }

        /// <summary>
        /// Copies the file name, size, URL and icon of each attachment into new
        /// SocialAttachedAttachment objects. Taps therefore report these copies rather than the
        /// source objects.
        /// </summary>
        private void ReloadAttachments()
        {
            Attachments = new ObservableCollection<SocialAttachedAttachment>();
            foreach (var att in _attachments.Attachments)
            {
                Attachments.Add(new SocialAttachedAttachment()
                {
                    attachmentFileName = att.attachmentFileName,
                    attachmentSize = att.attachmentSize,
                    attachmentURL = att.attachmentURL,
                    attachmentIcon = att.attachmentIcon
                });
            }
        }

        /// <summary>
        /// Must run after the constructor, and before ReloadImages for the photos to show, because
        /// only this method sets the column widths and the row and column of each slot. It asks for
        /// small images for up to four photos and turns on the "show more" label when there are
        /// more than four. It does nothing when there are no photos.
        /// </summary>
        public void InitializeImages()
        {
            if (ImageIsVisible)
            {
                ShowMoreVisible = false;
                // Setting slot 1 visible before the count checks is valid here because
                // ImageIsVisible means at least one photo exists.
                Image1Visible = true;
                if (_attachments.Photos.Count >= 1)
                {
                    LoadSmallImage(_attachments.Photos.First().src, 1);
                }

                if (_attachments.Photos.Count >= 2)
                {
                    Image2Visible = true;
                    LoadSmallImage(_attachments.Photos[1].src, 2);
                }

                if (_attachments.Photos.Count >= 3)
                {
                    Image3Visible = true;
                    LoadSmallImage(_attachments.Photos[2].src, 3);
                }

                if (_attachments.Photos.Count >= 4)
                {
                    Image4Visible = true;
                    LoadSmallImage(_attachments.Photos[3].src, 4);
                }

                // Photos beyond the fourth are never loaded into a slot. They are reached only
                // through ShowMoreTapped.
                if (_attachments.Photos.Count > 4)
                {
                    ShowMoreVisible = true;
                }

                // The layout is chosen from the visibility flags set above, so the nesting gives
                // four cases: 1, 2, 3, or 4 or more photos. This method never sets the flags back
                // to false.
                if (Image1Visible)
                {
                    if (Image2Visible)
                    {
                        if (Image3Visible)
                        {
                            if (Image4Visible)
                            {
                                // On a phone four photos form a 2×2 grid, with rows 0 and 1 and
                                // only columns 1 and 2 given width. Example: 5 photos on a phone
                                // give a height of 100, a 2×2 grid and a visible "show more"
                                // label.
                                if (Device.Idiom == TargetIdiom.Phone) // 4 images
                                {
                                    Col1Width = new GridLength(1, GridUnitType.Star);
                                    Col2Width = new GridLength(1, GridUnitType.Star);
                                    Col3Width = new GridLength(0);
                                    Col4Width = new GridLength(0);

                                    Image1Row = 0;
                                    Image1Col = 0;
                                    Image2Row = 0;
                                    Image2Col = 1;
                                    Image3Row = 1;
                                    Image3Col = 0;
                                    Image4Row = 1;
                                    Image4Col = 1;
                                }
                                else
                                {
                                    // On other idioms the four photos sit in one row of four equal
                                    // star columns.
                                    Col1Width = new GridLength(1, GridUnitType.Star);
                                    Col2Width = new GridLength(1, GridUnitType.Star);
                                    Col3Width = new GridLength(1, GridUnitType.Star);
                                    Col4Width = new GridLength(1, GridUnitType.Star);

                                    Image1Row = 0;
                                    Image1Col = 0;
                                    Image2Row = 0;
                                    Image2Col = 1;
                                    Image3Row = 0;
                                    Image3Col = 2;
                                    Image4Row = 0;
                                    Image4Col = 3;
                                }
                            }
                            else // 3 images
                            {
                                // Three photos share one row of three equal columns, and column 4
                                // stays collapsed.
                                Col1Width = new GridLength(1, GridUnitType.Star);
                                Col2Width = new GridLength(1, GridUnitType.Star);
                                Col3Width = new GridLength(1, GridUnitType.Star);
                                Col4Width = new GridLength(0);

                                Image1Row = 0;
                                Image1Col = 0;
                                Image2Row = 0;
                                Image2Col = 1;
                                Image3Row = 0;
                                Image3Col = 2;
                            }

                        }
                        else // 2 images
                        {
                            // Two photos sit side by side in two equal columns.
                            Col1Width = new GridLength(1, GridUnitType.Star);
                            Col2Width = new GridLength(1, GridUnitType.Star);
                            Col3Width = new GridLength(0);
                            Col4Width = new GridLength(0);

                            Image1Row = 0;
                            Image1Col = 0;
                            Image2Row = 0;
                            Image2Col = 1;
                        }
                    }
                    else // 1 image
                    {
                        // A single photo fills the only column with AspectFit, so the whole image
                        // shows uncropped instead of cropped as in the other layouts.
                        Image1Row = 0;
                        Image1Col = 0;
                        Image1Aspect = Aspect.AspectFit;
                        Col1Width = new GridLength(1, GridUnitType.Star);
                        Col2Width = new GridLength(0);
                        Col3Width = new GridLength(0);
                        Col4Width = new GridLength(0);
                    }
                }
            }
        }

        /// <summary>
        /// Asks for the full-size image of each of the first four photos. A slot that already has a
        /// cached large image is only reassigned, with no new load. The visibility and "show more"
        /// rules match InitializeImages, but the grid layout is left as it is.
        /// </summary>
        public void ReloadImages()
        {
            if (ImageIsVisible)
            {
                ShowMoreVisible = false;
                Image1Visible = true;
                if (_attachments.Photos.Count >= 1)
                {
                    if (image1Loaded == null)
                    {
                        LoadImage(_attachments.Photos.First().src, 1);
                    }
                    else // in case we did load the small one
                    {
                        // The cached large image can differ from the bound one when a small image
                        // was shown in between. Assigning only on a difference avoids a redundant
                        // property change.
                        if (!image1Loaded.Equals(Image))
                        {
                            Image = image1Loaded;
                        }
                    }
                }

                if (_attachments.Photos.Count >= 2)
                {
                    Image2Visible = true;
                    if (image2Loaded == null)
                    {
                        LoadImage(_attachments.Photos[1].src, 2);
                    }
                    else // in case we did load the small one
                    {
                        if (!image2Loaded.Equals(Image2))
                        {
                            Image2 = image2Loaded;
                        }
                    }
                }

                if (_attachments.Photos.Count >= 3)
                {
                    Image3Visible = true;
                    if (image3Loaded == null)
                    {
                        LoadImage(_attachments.Photos[2].src, 3);
                    }
                    else // in case we did load the small one
                    {
                        if (!image3Loaded.Equals(Image3))
                        {
                            Image3 = image3Loaded;
                        }
                    }
                }

                if (_attachments.Photos.Count >= 4)
                {
                    Image4Visible = true;
                    if (image4Loaded == null)
                    {
                        LoadImage(_attachments.Photos[3].src, 4);
                    }
                    else // in case we did load the small one
                    {
                        if (!image4Loaded.Equals(Image4))
                        {
                            Image4 = image4Loaded;
                        }
                    }
                }

                if (_attachments.Photos.Count > 4)
                {
                    ShowMoreVisible = true;
                }
            }
        }

        /// <summary>
        /// Passes the slot number to the loader along with ImageLoaded as the callback. ImageLoaded
        /// then uses its identifier argument to pick the slot, and its flag to tell a small result
        /// from a large one.
        /// </summary>
        private void LoadImage(string imageUrl, int number)
        {
            CoreImageLoader.LoadImage(imageUrl, number, ImageLoaded);
        }

        /// <summary>
        /// Same as LoadImage but through the small-image entry of the loader. Both results end up
        /// in the same ImageLoaded callback.
        /// </summary>
        private void LoadSmallImage(string imageUrl, int number)
        {
            CoreImageLoader.LoadSmallImage(imageUrl, number, ImageLoaded);
        }

        /// <summary>
        /// Called with the loaded image, a slot identifier and whether the image is large. A null
        /// image changes nothing. A large image is always shown and cached. A small image is shown
        /// only while no large one is cached. Example: if slot 2's large image arrives first,
        /// image2Loaded is set, and a small result arriving afterwards is ignored.
        /// </summary>
        private void ImageLoaded(ImageSource image, int identifier, bool isLarge)
        {
            if (image != null)
            {
                switch (identifier)
                {
                    case 2:
                        if (isLarge || image2Loaded == null)
                        {
                            Image2 = image;
                        }
                        if (isLarge)
                        {
                            // The cache stores what the property now holds, so the Equals check in
                            // ReloadImages compares against the bound value.
                            image2Loaded = Image2;
                        }

                        break;
                    case 3:
                        if (isLarge || image3Loaded == null)
                        {
                            Image3 = image;
                        }
                        if (isLarge)
                        {
                            image3Loaded = Image3;
                        }

                        break;
                    case 4:
                        if (isLarge || image4Loaded == null)
                        {
                            Image4 = image;
                        }
                        if (isLarge)
                        {
                            image4Loaded = Image4;
                        }

                        break;
                    // Identifier 1 and any value other than 2, 3 or 4 all go to slot 1.
                    default:
                        if (isLarge || image1Loaded == null)
                        {
                            Image = image;
                        }
                        if (isLarge)
                        {
                            image1Loaded = Image;
                        }

                        break;
                }
            }
        }
    }
}
