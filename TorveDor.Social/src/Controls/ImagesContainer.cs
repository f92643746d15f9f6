/*
 * Turns a social post's photo attachments into layout data for a bindable grid of up to four image
 * slots. The constructor sets which slots show, their rows and columns, the column widths, the
 * aspect, a row height and a "show all" label. It then calls InitImages, which records each slot's
 * URL and fills the slot on a worker thread from ImageLoader.TryGetImage. Later, LoadImages with a
 * callback fetches the slots that are still empty through ImageLoader.LoadImage. GetImage1 to
 * GetImage4 return either the loaded image or the default photo. The Images dictionary, keyed 1 to
 * 4, is the state shared between these methods and the background tasks, and the settable
 * properties raise PropertyChanged only when their value changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.Synergy.Helpers;
using JetBrains.Annotations;
using TorveDor.Social.Helpers;
using TorveDor.Social.Models;
using Xamarin.Forms;
using ImageLoader = CyveTix.App.Helpers.ImageLoader;

namespace TorveDor.Social.Controls
{
    public class ImagesContainer : INotifyPropertyChanged
    {
        /// <summary>
        /// Row height on a phone when the post has one to three photos.
        /// </summary>
        private const int IdealImageHeight = 270;

        private readonly SocialPost       _post;
        private readonly ImageSource      _defaultImage;
        private readonly int              _imageCount;
        private          IMediaHandler    _mediaHandler;
        /// <summary>
        /// Pre-filled with empty entries for keys 1 to 4, so Images[imageId] finds an entry for
        /// every slot id used here; slot n is backed by ImageData[n - 1]. A dictionary assigned
        /// through Images needs the same keys, or those lookups throw KeyNotFoundException.
        /// </summary>
        private          Dictionary<int, SocialImage> images = new Dictionary<int, SocialImage>(4) { { 1, new SocialImage() }, { 2, new SocialImage() }, { 3, new SocialImage() }, { 4, new SocialImage() } };

        public ImagesContainer(SocialPost post)
        {
            _mediaHandler = IoC.Container.Resolve<IMediaHandler>();
            // Returned by GetImage for a slot that is within the photo count but not yet loaded.
            _defaultImage = ImageLoader.DefaultPhotoImage();

            _post = post;
            // Cast throws InvalidCastException if any photo-type attachment is not a
            // SocialAttachedPhoto. The list keeps attachment order and may hold more than four
            // items; only the first four get slots.
            ImageData = post.GetAttachmentsOfType(SocialAttachmentType.photo).Cast<SocialAttachedPhoto>().ToList();
            _imageCount = 0;
            // With no photos, IsVisible is false and every layout property keeps its default:
            // flags false, widths zero, ImageHeight 0. Because _imageCount stays 0, GetImage
            // returns null for every slot.
            if (ImageData.Any())
            {
                _imageCount = ImageData.Count;
                IsVisible = true;
                // Row height depends on device and count. A phone gets 100 for four or more
                // photos, otherwise 270; any other idiom gets 200 or 540. For example, five photos
                // on a tablet give 200.
                if (Device.Idiom.Equals(TargetIdiom.Phone))
                {
                    ImageHeight = _imageCount > 3 ? 100 : IdealImageHeight;
                }
                else
                {
                    if (_imageCount > 3)
                        ImageHeight = 200;
                    else
                        ImageHeight = 540;
                }

                // These chained assignments leave all four slot flags and the show-more flag false
                // before the count switches the needed ones on.
                Image3Visible   = Image4Visible = false;
                Image2Visible = Image3Visible = false;
                Image1Visible = Image2Visible = false;
                ShowMoreVisible = false;

                // Slot n is visible when the count is at least n. For example, three photos turn
                // on slots 1 to 3 and leave slot 4 hidden.
                if (_imageCount >= 1)
                    Image1Visible = true;
                if (_imageCount >= 2)
                    Image2Visible = true;
                if (_imageCount >= 3)
                    Image3Visible = true;
                if (_imageCount >= 4)
                    Image4Visible = true;

                // Only more than four photos need a label. With seven photos the fallback "Show
                // all number Images" becomes "Show all 7 Images"; Replace changes every "number"
                // in the text, including one in the post's own ViewAllText.
                if (_imageCount > 4)
                {
                    ShowMoreText = _post.ViewAllText ??
                                   Translator.TranslateToDo("Show all number Images");
                    ShowMoreText    = ShowMoreText.Replace("number", _imageCount.ToString());
                    ShowMoreVisible = true;
                }

                // Runs after the flags are set. Each slot's URL is written before its worker task
                // starts, so a later LoadImages call sees the URLs even while those tasks are
                // still running.
                InitImages(null);

                // The flags are cumulative, so these nested checks pick the layout by count: four
                // or more, three, two or one visible slots.
                if (Image1Visible)
                {
                    if (Image2Visible)
                    {
                        if (Image3Visible)
                        {
                            if (Image4Visible)
                            {
                                // Phones place four slots in a 2x2 grid. Columns 3 and 4 collapse
                                // to zero width, and slots 3 and 4 move to row 1.
                                if (Device.Idiom == TargetIdiom.Phone)
                                {
                                    Col1Width = new GridLength(1, GridUnitType.Star);
                                    Col2Width = new GridLength(1, GridUnitType.Star);
                                    Col3Width = new GridLength(0, GridUnitType.Absolute);
                                    Col4Width = new GridLength(0, GridUnitType.Absolute);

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
                                    // Other idioms place all four slots in one row of four equal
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
                            else
                            {
                                // Three photos fill one row of three equal columns. Slot 4's row
                                // and column stay at 0, but that slot is hidden.
                                Col1Width = new GridLength(1, GridUnitType.Star);
                                Col2Width = new GridLength(1, GridUnitType.Star);
                                Col3Width = new GridLength(1, GridUnitType.Star);
                                Col4Width = new GridLength(0, GridUnitType.Absolute);

                                Image1Row = 0;
                                Image1Col = 0;
                                Image2Row = 0;
                                Image2Col = 1;
                                Image3Row = 0;
                                Image3Col = 2;
                            }
                        }
                        else
                        {
                            // Two photos share one row of two equal columns.
                            Col1Width = new GridLength(1, GridUnitType.Star);
                            Col2Width = new GridLength(1, GridUnitType.Star);
                            Col3Width = new GridLength(0, GridUnitType.Absolute);
                            Col4Width = new GridLength(0, GridUnitType.Absolute);

                            Image1Row = 0;
                            Image1Col = 0;
                            Image2Row = 0;
                            Image2Col = 1;
                        }
                    }
                    else
                    {
                        // A single photo takes the full width with AspectFit, so the whole image
                        // shows; the multi-slot layouts keep the default AspectFill.
                        Image1Row    = 0;
                        Image1Col    = 0;
                        Image1Aspect = Aspect.AspectFit;
                        Col1Width    = new GridLength(1, GridUnitType.Star);
                        Col2Width    = new GridLength(0, GridUnitType.Absolute);
                        Col3Width    = new GridLength(0, GridUnitType.Absolute);
                        Col4Width    = new GridLength(0, GridUnitType.Absolute);
                    }
                }
            }
            else
            {
                IsVisible = false;
            }
        }

        /// <summary>
        /// Slot state keyed 1 to 4. It is replaced as a whole only through this setter; the loading
        /// methods change the entries in place.
        /// </summary>
        public Dictionary<int, SocialImage> Images { 
            get => images;
            set {
                if(Equals(images, value))
                    return;
                images = value;
                OnPropertyChanged(nameof(Images));
            } 
        }
        
        /// <summary>
        /// Set only in the constructor; true exactly when the post has at least one photo.
        /// </summary>
        public bool IsVisible      { get; }
        
        private bool image1Visible;
        public bool Image1Visible
        {
            get => image1Visible;
            set {
                if(image1Visible == value)
                    return;
                image1Visible = value;
                OnPropertyChanged(nameof(Image1Visible));
            }
        }

        private bool image2Visible;

        public bool Image2Visible
        {
            get => image2Visible;
            set {
                if(image2Visible == value)
                    return;
                image2Visible = value;
                OnPropertyChanged(nameof(Image2Visible));
            }
        }

        private bool image3Visible;

        public bool Image3Visible
        {
            get => image3Visible;
            set {
                if(image3Visible == value)
                    return;
                image3Visible = value;
                OnPropertyChanged(nameof(Image3Visible));
            }
        }

        private bool image4Visible;

        public bool Image4Visible
        {
            get => image4Visible;
            set {
                if(image4Visible == value)
                    return;
                image4Visible = value;
                OnPropertyChanged(nameof(Image4Visible));
            }
        }

        private bool showMoreVisible;

        public bool ShowMoreVisible
        {
            get => showMoreVisible;
            set {
                if(showMoreVisible == value)
                    return;
                showMoreVisible = value;
                OnPropertyChanged(nameof(ShowMoreVisible));
            }
        }

        private int image1Row;

        public int Image1Row
        {
            get => image1Row;
            set {
                if(image1Row == value)
                    return;
                image1Row = value;
                OnPropertyChanged(nameof(Image1Row));
            }
        }

        private int image2Row;

        public int Image2Row
        {
            get => image2Row;
            set {
                if(image2Row == value)
                    return;
                image2Row = value;
                OnPropertyChanged(nameof(Image2Row));
            }
        }

        private int image3Row;

        public int Image3Row
        {
            get => image3Row;
            set {
                if(image3Row == value)
                    return;
                image3Row = value;
                OnPropertyChanged(nameof(Image3Row));
            }
        }

        private int image4Row;

        public int Image4Row
        {
            get => image4Row;
            set {
                if(image4Row == value)
                    return;
                image4Row = value;
                OnPropertyChanged(nameof(Image4Row));
            }
        }

        private int image1Col;

        public int Image1Col
        {
            get => image1Col;
            set {
                if(image1Col == value)
                    return;
                image1Col = value;
                OnPropertyChanged(nameof(Image1Col));
            }
        }

        private int image2Col;

        public int Image2Col
        {
            get => image2Col;
            set {
                if(image2Col == value)
                    return;
                image2Col = value;
                OnPropertyChanged(nameof(Image2Col));
            }
        }

        private int image3Col;

        public int Image3Col
        {
            get => image3Col;
            set {
                if(image3Col == value)
                    return;
                image3Col = value;
                OnPropertyChanged(nameof(Image3Col));
            }
        }

        private int image4Col;

        public int Image4Col
        {
            get => image4Col;
            set {
                if(image4Col == value)
                    return;
                image4Col = value;
                OnPropertyChanged(nameof(Image4Col));
            }
        }

        /// <summary>
        /// The implicit double conversion makes this an absolute zero width, so every column is
        /// collapsed until the constructor picks a layout.
        /// </summary>
        private GridLength col1Width = 0;

        public GridLength Col1Width
        {
            get => col1Width;
            set {
                if(EqualityComparer<GridLength>.Default.Equals(col1Width, value))
                    return;
                col1Width = value;
                OnPropertyChanged(nameof(Col1Width));
            }
        }

        private GridLength col2Width = 0;

        public GridLength Col2Width
        {
            get => col2Width;
            set {
                if(EqualityComparer<GridLength>.Default.Equals(col2Width, value))
                    return;
                col2Width = value;
                OnPropertyChanged(nameof(Col2Width));
            }
        }

        private GridLength col3Width = 0;

        public GridLength Col3Width
        {
            get => col3Width;
            set {
                if(EqualityComparer<GridLength>.Default.Equals(col3Width, value))
                    return;
                col3Width = value;
                OnPropertyChanged(nameof(Col3Width));
            }
        }

        private GridLength col4Width = 0;

        public GridLength Col4Width
        {
            get => col4Width;
            set {
                if(EqualityComparer<GridLength>.Default.Equals(col4Width, value))
                    return;
                col4Width = value;
                OnPropertyChanged(nameof(Col4Width));
            }
        }

        /// <summary>
        /// Every slot starts as AspectFill; only the single-photo layout changes slot 1.
        /// </summary>
        private Aspect image1Aspect = Aspect.AspectFill;

        public Aspect Image1Aspect
        {
            get => image1Aspect;
            set {
                if(image1Aspect == value)
                    return;
                image1Aspect = value;
                OnPropertyChanged(nameof(Image1Aspect));
            }
        }

        private Aspect image2Aspect = Aspect.AspectFill;

        public Aspect Image2Aspect
        {
            get => image2Aspect;
            set {
                if(image2Aspect == value)
                    return;
                image2Aspect = value;
                OnPropertyChanged(nameof(Image2Aspect));
            }
        }

        private Aspect image3Aspect = Aspect.AspectFill;

        public Aspect Image3Aspect
        {
            get => image3Aspect;
            set {
                if(image3Aspect == value)
                    return;
                image3Aspect = value;
                OnPropertyChanged(nameof(Image3Aspect));
            }
        }

        private Aspect image4Aspect = Aspect.AspectFill;

        public Aspect Image4Aspect
        {
            get => image4Aspect;
            set {
                if(image4Aspect == value)
                    return;
                image4Aspect = value;
                OnPropertyChanged(nameof(Image4Aspect));
            }
        }

        private string showMoreText;

        public string ShowMoreText
        {
            get => showMoreText;
            set {
                // An ordinal comparison, so a label differing only in case or culture still counts
                // as a change and raises the event.
                if(string.Equals(showMoreText, value, StringComparison.Ordinal))
                    return;
                showMoreText = value;
                OnPropertyChanged(nameof(ShowMoreText));
            }
        }

        /// <summary>
        /// Attachment order decides which photo lands in which slot.
        /// </summary>
        public List<SocialAttachedPhoto> ImageData { get; }

        /// <summary>
        /// Fixed at construction from the device idiom and the photo count; 0 when there are no
        /// photos.
        /// </summary>
        public double ImageHeight { get; }

        /// <summary>
        /// Each accessor returns null for a slot above the photo count, the default photo while the
        /// slot is unloaded, and the stored image once it is loaded.
        /// </summary>
        public ImageSource GetImage1()
        {
            return GetImage(1);
        }

        public ImageSource GetImage2()
        {
            return GetImage(2);
        }

        public ImageSource GetImage3()
        {
            return GetImage(3);
        }

        public ImageSource GetImage4()
        {
            return GetImage(4);
        }

        /// <summary>
        /// Visits slots 1 up to the smaller of the photo count and 4, in order. With two photos
        /// only slots 1 and 2 get a URL and a background lookup.
        /// </summary>
        public void InitImages(Action<int, ImageSource> imageLoaded)
        {
            if (_imageCount >= 1)
                InitImage(1, imageLoaded);

            if (_imageCount >= 2)
                InitImage(2, imageLoaded);

            if (_imageCount >= 3)
                InitImage(3, imageLoaded);
            
            if (_imageCount >= 4)
                InitImage(4, imageLoaded);
        }
        /// <summary>
        /// Covers the same slot range as InitImages. Each LoadImage call returns at once when
        /// imageLoaded is null, so a null callback loads nothing. Otherwise the callback gets the
        /// slot id and image once for each slot whose load completes.
        /// </summary>
        public void LoadImages(Action<int, ImageSource> imageLoaded)
        {
            if (_imageCount >= 1)
                LoadImage(1, imageLoaded);

            if (_imageCount >= 2)
                LoadImage(2, imageLoaded);

            if (_imageCount >= 3)
                LoadImage(3, imageLoaded);
            
            if (_imageCount >= 4)
                LoadImage(4, imageLoaded);
        }

        /// <summary>
        /// Records the slot's URL at once, then stores on a worker thread whatever
        /// ImageLoader.TryGetImage yields for it. A slot whose attachment is null gets a null URL
        /// and stays unloaded.
        /// </summary>
        private void InitImage(int imageId, Action<int, ImageSource> imageLoaded)
        {
            // Ids outside 1 to the photo count are ignored; with three photos, id 4 leaves the
            // slot untouched.
            if (imageId > 0 && imageId <= _imageCount)
            {
                Images[imageId].ImageUrl = ImageData[imageId - 1]?.src;
                // The task is not awaited, so construction finishes before the lookups do, and
                // GetImage may return the default photo until the task stores a result.
                Task.Run(() =>
                {
                    var image = TryGetImage(imageId);
                    if (image != null)
                    {
                        Images[imageId].Image = image;
                        Images[imageId].IsImageLoaded = true;
                    }
                }).ConfigureAwait(false);
            }
        }

        private ImageSource GetImage(int imageId)
        {
            // Ids above the count give null, so hidden slots bind to no image. Ids 1 to 4 come
            // from GetImage1 to GetImage4.
            if (imageId > _imageCount)
            {
                return null;
            }

            // IsImageLoaded is set only after Image is stored, so a true flag means the image is
            // ready to return.
            if (Images[imageId].IsImageLoaded)
            {
                return Images[imageId].Image;
            }
            else
            {
                return _defaultImage;
            }
        }

        /// <summary>
        /// Does nothing when there is no callback, when the id is above the photo count, when the
        /// slot is already loaded, or when the slot has no URL.
        /// </summary>
        private void LoadImage(int imageId, Action<int, ImageSource> imageLoaded)
        {
            // The photo-count check keeps lookups within the slots that have URLs.
            if(imageId > _imageCount || imageLoaded == null )
                return;
            
            var socialImg = Images[imageId];
            // Slots already filled, for example by InitImage's TryGetImage call, are not fetched
            // again, and a slot whose URL is blank is left alone.
            if (socialImg != null && !socialImg.IsImageLoaded && !string.IsNullOrWhiteSpace(socialImg.ImageUrl))
            {
                Task.Run(() =>
                {
                    // When ImageLoader.LoadImage delivers an image, the callback stores it, marks
                    // the slot loaded, then passes the stored image to the caller with the slot
                    // id.
                    ImageLoader.LoadImage(socialImg.ImageUrl, (image, isLarge) =>
                    {
                        socialImg.Image = image;
                        socialImg.IsImageLoaded = true;
                        imageLoaded(imageId, socialImg.Image);
                    });
                }).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Asks ImageLoader.TryGetImage for the slot's URL and, on success, stores the image and
        /// marks the slot loaded. It returns null when the URL is blank or the loader yields null;
        /// the slot then stays unloaded, so LoadImage will still fetch it.
        /// </summary>
        private ImageSource TryGetImage(int imageId)
        {
            var socialImg = Images[imageId];
            if (socialImg != null && !string.IsNullOrWhiteSpace(socialImg.ImageUrl))
            {
                var image = ImageLoader.TryGetImage(socialImg.ImageUrl);
                if (image != null)
                {
                    socialImg.Image = image;
                    socialImg.IsImageLoaded = true;
                    return socialImg.Image;
                }
            }

            return null;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
