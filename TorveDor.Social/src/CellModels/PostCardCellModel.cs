/*
 * Builds the view model for the expanded post in a post card. The constructor formats the full
 * text with tappable links, turns attached files and linked entities into PostAttachmentItem rows,
 * and wires every command to an event, so a tap does nothing unless the hosting page listens.
 * Pictures are not fetched at construction: OnCellAppearing starts each load and writes the result
 * on the main thread into the image properties the cell binds to. PostAttachmentItem pairs an
 * icon, a caption and a tap action for one row.
 */
namespace TorveDor.Social.CellModels
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Input;
    using CyveTix.App.Constants;
    using CyveTix.App.Helpers;
    using CyveTix.App.ViewModels;
    using CyveTix.Synergy.Interfaces;
    using TorveDor.Social.CellViews;
    using TorveDor.Social.Constants;
    using TorveDor.Social.Controls;
    using TorveDor.Social.Helpers;
    using TorveDor.Social.Models;
    using Xamarin.Forms;

    /// <summary>
    /// The post at the top of a post card: everything the feed cell shows, with the text in full
    /// (links tappable), every file and linked entity as a row, and a poll that can be voted on.
    /// It is drawn by PostCardCell.
    /// </summary>
    public class PostCardCellModel : TimeLineCellModel
    {
        /// <summary>
        /// Carries Post.SenderResId of the post's sender.
        /// </summary>
        public event EventHandler<int> SenderTapped;
        public event EventHandler<BaseSocialAttachedObject> EntityTapped;
        public event EventHandler<SocialAttachedDocument> NewsTapped;
        public event EventHandler<List<Vote>> VoteTapped;
        /// <summary>
        /// Hides the base event, and HandleShowMoreCommand raises only this one. A listener must
        /// therefore subscribe through a PostCardCellModel reference, not a TimeLineCellModel one.
        /// </summary>
        public new event EventHandler<List<string>> ShowMorePhotosTapped;

        public PostCardCellModel(SocialPost post, IApplicationInfo applicationInfo, object settingsDataSource)
            : base(post, applicationInfo, settingsDataSource)
        {
            // The cell view that draws this model is chosen from this type.
            CellType = typeof(PostCardCell);

            // Link taps inside the formatted text are routed to HandleUrl.
            FormattedContent = SocialHelpers.FormatRichContent(post.ContentBlocks, post.Content, HandleUrl, post.IsHtmlContent);
            // Built only when a news container exists; otherwise it stays null and there is no
            // full news text to show.
            NewsFullText = NewsContainer != null ? new RealNewsContainer(post, false).FullText : null;

            AttachmentItems = new List<PostAttachmentItem>();
            if (post.AttachedObjects != null)
            {
                // Files are listed whether or not a single entity block is shown, and each row
                // raises EntityTapped with its file object.
                foreach (var attachment in post.GetAttachmentsOfType(SocialAttachmentType.attachment).OfType<SocialAttachedAttachment>())
                {
                    AttachmentItems.Add(new PostAttachmentItem(SvgIconLoader.GetStream(CoreIcons.PaperClip), attachment.attachmentFileName, () => EntityTapped?.Invoke(this, attachment)));
                }

                // A single entity has its own block; several are listed as rows.
                if (!IsSingleEntityVisible)
                {
                    // Photos, files, polls and groups are left out of these rows; every other
                    // attachment array adds its items.
                    foreach (var array in post.AttachedObjects.Where(a => a.Type != SocialAttachmentType.photo && a.Type != SocialAttachmentType.attachment && a.Type != SocialAttachmentType.poll && a.Type != SocialAttachmentType.group))
                    {
                        // Items that are posts themselves are skipped, so a linked post never
                        // becomes a link row.
                        foreach (var entity in array.Items.Where(e => !(e is SocialPost)))
                        {
                            AttachmentItems.Add(new PostAttachmentItem(SvgIconLoader.GetStream(CoreIcons.Link), entity.FriendlyName, () => EntityTapped?.Invoke(this, entity)));
                        }
                    }
                }
            }

            SenderCommand = new Command(() => SenderTapped?.Invoke(this, Post.SenderResId));
            // Passes null when there is no single entity container.
            SingleEntityCommand = new Command(() => EntityTapped?.Invoke(this, SingleEntityContainer?.AttachedObject));
            NewsCommand = new Command(HandleNewsCommand);
            ImageCommand = new Command<string>(HandleImageCommand);
            ShowMoreCommand = new Command(HandleShowMoreCommand);
            LikeCommand = new Command(HandleLikeClick);
            ReshareCommand = new Command(HandleReshareClick);
            MoreOptionsCommand = new Command(HandleMoreOptionsClick);
            PollImageCommand = new Command(HandlePollImageClick);
            // Listeners get the list PollContainer.VoteTapped returns, or null when the post has
            // no poll.
            VoteCommand = new Command(() => VoteTapped?.Invoke(this, PollContainer?.VoteTapped()));
        }

        public FormattedString FormattedContent { get; }
        public FormattedString NewsFullText { get; }
        public List<PostAttachmentItem> AttachmentItems { get; }
        /// <summary>
        /// True once the constructor has added at least one file or entity row.
        /// </summary>
        public bool AttachmentsVisible => AttachmentItems.Count > 0;

        public ImageSource SenderImage { get; private set; }
        public ImageSource NewsImage { get; private set; }
        public ImageSource SingleEntityImage { get; private set; }
        public ImageSource Image1 { get; private set; }
        public ImageSource Image2 { get; private set; }
        public ImageSource Image3 { get; private set; }
        public ImageSource Image4 { get; private set; }
        public ImageSource PollImage { get; private set; }
        public ImageSource PollResultImage { get; private set; }
        public ImageSource ReshareSenderImage { get; private set; }

        /// <summary>
        /// Each read calls SvgIconLoader.GetStream again; nothing is cached here.
        /// </summary>
        public Stream ReshareIcon => SvgIconLoader.GetStream(typeof(SocialIcons), SocialIcons.Reshare);
        public Stream CommentsIcon => SvgIconLoader.GetStream(typeof(SocialIcons), SocialIcons.Comment);
        public Stream OptionsIcon => SvgIconLoader.GetStream(CoreIcons.VerticalDots);

        public ICommand SenderCommand { get; }
        public ICommand SingleEntityCommand { get; }
        public ICommand NewsCommand { get; }
        public ICommand ImageCommand { get; }
        public ICommand ShowMoreCommand { get; }
        public ICommand LikeCommand { get; }
        public ICommand ReshareCommand { get; }
        public ICommand MoreOptionsCommand { get; }
        public ICommand PollImageCommand { get; }
        public ICommand VoteCommand { get; }

        /// <summary>
        /// Loads the pictures when the card shows the post.
        /// </summary>
        public override void OnCellAppearing()
        {
            // Base loading runs first, and each load below is skipped when its container is null.
            base.OnCellAppearing();
            // Image callbacks may arrive off the UI thread, so every assignment to a bound
            // property is marshalled with BeginInvokeOnMainThread.
            SenderImageContainer?.LoadImage(image => Device.BeginInvokeOnMainThread(() => SenderImage = image));
            ReshareContainer?.SenderImageContainer?.LoadImage(image => Device.BeginInvokeOnMainThread(() => ReshareSenderImage = image));
            NewsContainer?.LoadImage(image => Device.BeginInvokeOnMainThread(() => NewsImage = image));
            SingleEntityContainer?.LoadImage(image => Device.BeginInvokeOnMainThread(() => SingleEntityImage = image));
            PollContainer?.LoadPollImage(image => Device.BeginInvokeOnMainThread(() => PollImage = image));
            // The second callback is empty, so nothing more happens once the result image is
            // handled.
            PollContainer?.LoadResultImage(image => Device.BeginInvokeOnMainThread(() => PollResultImage = image), () => { });
            // Slots 1 to 4 fill Image1 to Image4; any other slot number is ignored.
            ImagesContainer?.LoadImages((slot, image) => Device.BeginInvokeOnMainThread(() =>
            {
                if (slot == 1) Image1 = image;
                else if (slot == 2) Image2 = image;
                else if (slot == 3) Image3 = image;
                else if (slot == 4) Image4 = image;
            }));
        }

        /// <summary>
        /// Shows the like and reply counts of the post as it is now.
        /// </summary>
        public void RefreshBottomBar()
        {
            // Builds a new container from the current Post and assigns it, replacing the old one
            // instead of updating it.
            BottomBar = new PostBottomBarContainer(Post, _applicationInfo);
        }

        public override void HandleShowMoreCommand()
        {
            // Sends the source of every photo attachment, in attachment order.
            ShowMorePhotosTapped?.Invoke(this, PhotoLocations());
        }

        /// <param name="number">The photo's slot, "1" to "4".</param>
        private void HandleImageCommand(string number)
        {
            // The tapped slot becomes a zero-based index into the same photo list, so "3" gives
            // SelectedIndex 2. The parameter must be a numeric string, because int.Parse throws on
            // anything else.
            OnImageTapped(new ImageLargeViewParameter
            {
                ImageLocations = PhotoLocations(),
                SelectedIndex = int.Parse(number) - 1
            });
        }

        private void HandleNewsCommand()
        {
            // Only the first document attachment is used; when there is none, no event is raised.
            if (Post.GetAttachmentsOfType(SocialAttachmentType.document).FirstOrDefault() is SocialAttachedDocument document)
            {
                NewsTapped?.Invoke(this, document);
            }
        }

        private List<string> PhotoLocations()
        {
            // OfType drops anything in the photo arrays that is not a SocialAttachedPhoto, and the
            // list is rebuilt on every call.
            return Post.GetAttachmentsOfType(SocialAttachmentType.photo).OfType<SocialAttachedPhoto>().Select(p => p.src).ToList();
        }
    }

    /// <summary>
    /// One file or linked entity listed under a post.
    /// </summary>
    public class PostAttachmentItem
    {
        public PostAttachmentItem(Stream icon, string description, Action tapped)
        {
            Icon = icon;
            Description = description;
            // The action is wrapped in a Command so the row's view can bind to it.
            AttachmentCellCommand = new Command(tapped);
        }

        public Stream Icon { get; }

        public string Description { get; }

        public ICommand AttachmentCellCommand { get; }
    }
}
