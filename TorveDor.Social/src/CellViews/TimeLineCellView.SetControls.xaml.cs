/*
 * Copies the state of the cell's current timeline model into the cell's named XAML controls in one
 * pass. SetControls reads _currentModel section by section: reshare, sender, news, content, poll,
 * request and reminder, image grid, single entity, shared-with labels and bottom bar. For each
 * section it sets the block's visibility from a model flag. It then fills that block's controls
 * only when the block is shown and, where checked, its sub-container exists. Nothing is changed
 * when _currentModel is null, and hidden blocks are skipped rather than cleared, so their controls
 * keep values from an earlier call.
 */
using CyveTix.Synergy;
using TorveDor.Social.CellModels;
using TorveDor.Social.Controls;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace TorveDor.Social.CellViews
{
    public partial class TimeLineCellView
    {
        #region Methods

        /// <summary>
        /// Reads only _currentModel, so that field must be assigned first. Calling it again with
        /// another model resets the visibility of each top-level block but rewrites the contents
        /// only of blocks that the new model shows.
        /// </summary>
        private void SetControls()
        {
            if (_currentModel != null)
            {
                ReshareContainer.IsVisible = _currentModel.ReshareVisible;
                if (ReshareContainer.IsVisible)
                    if (_currentModel.ReshareContainer != null)
                    {
                        // A null image leaves ReshareSenderImage.Source as it was, so a picture
                        // set by an earlier call can remain.
                        var image = _currentModel.ReshareContainer.SenderImageContainer.GetImage();
                        if (image != null)
                            ReshareSenderImage.Source = image;

                        ReshareSenderNameLabel.Text = _currentModel.ReshareContainer.SenderName;
                        ReshareSenderDateLabel.Text = _currentModel.ReshareContainer.DateLabel;
                        ReshareContentLabel.Text = _currentModel.ReshareContainer.Content;
                    }

                // The cast requires the NeutralSuperLight application resource to hold a Color.
                // The tinted, clipped frame appears only around reshared content; otherwise the
                // background is transparent and not clipped.
                ReshareBackground.FillColor = _currentModel.ReshareVisible
                    ? (Color) Application.Current.Resources["NeutralSuperLight"]
                    : Color.Transparent;

                ReshareBackground.HasShadow = false;
                ReshareBackground.Margin = new Thickness(0, 8);
                ReshareBackground.IsClippedToBounds = _currentModel.ReshareVisible;

                PostContainer.Margin = _currentModel.PostMargin;

                SenderBlock.IsVisible = _currentModel.IsSenderVisible;
                if (SenderBlock.IsVisible)
                {
                    // Same rule as the reshare sender: when GetImage returns null, the earlier
                    // SenderImage source stays.
                    var image = _currentModel.SenderImageContainer.GetImage();
                    if (image != null)
                        SenderImage.Source = image;

                    SenderName.Text = _currentModel.SenderName;
                    SenderDate.Text = _currentModel.DateLabel;
                }

                NewsBlock.IsVisible = _currentModel.IsNewsVisible;
                if (NewsBlock.IsVisible)
                    if (_currentModel.NewsContainer != null)
                    {
                        News.Text = _currentModel.NewsContainer.NewsLabel;
                        NewsDate.Text = _currentModel.NewsContainer.DateLabel;

                        // Banner visibility is set apart from the image lookup, so a visible
                        // banner with a null image keeps whatever Source NewsImage already had.
                        NewsImage.IsVisible = _currentModel.NewsContainer.BannerVisible;
                        var image = _currentModel.NewsContainer.GetImage();
                        if (image != null)
                            NewsImage.Source = image;

                        NewsTitle.Text = _currentModel.NewsContainer.Title;
                        NewsSummary.Text = _currentModel.NewsContainer.Summary;
                    }

                // Text is assigned even when the content is hidden, so this control always holds
                // the current model's content.
                PostFormattedContent.IsVisible = _currentModel.IsContentVisible;
                PostFormattedContent.Text = _currentModel.Content;

                PollBlock.IsVisible = _currentModel.IsPollVisible;
                if (PollBlock.IsVisible)
                    if (_currentModel.PollContainer != null)
                    {
                        PollResultBlock.IsVisible = _currentModel.PollContainer.ResultImageIsVisible;
                        // Unlike the sender and news images, the poll sources are assigned even
                        // when null, which clears them when the container supplies no image.
                        PollResultImage.Source = _currentModel.PollContainer.GetResultImage();

                        // The overlay and its label share one flag, so the closed message never
                        // shows without its backdrop.
                        ClosedMessageOverlay.IsVisible = _currentModel.PollContainer.IsClosedMessageVisible;
                        ClosedLabel.IsVisible = _currentModel.PollContainer.IsClosedMessageVisible;
                        ClosedLabel.Text = _currentModel.PollContainer.ClosedMessage;

                        PollQuestion.Text = _currentModel.PollContainer.PollQuestion;
                        PollVotes.Text = _currentModel.PollContainer.VotesLabel;
                        PollVoteNow.Text = _currentModel.PollContainer.VoteNowLabel;
                        PollVoteNow.IsVisible = _currentModel.PollContainer.VoteNowIsVisible;

                        PollImage.Source = _currentModel.PollContainer.GetPollImage();
                    }

                // The reset has to come before the two checks below. The shared wrapper ends up
                // visible when the request block, the reminder block or both are shown, and hidden
                // when neither is.
                ReminderOrRequestBlock.IsVisible = false;

                RequestBlock.IsVisible = _currentModel.IsRequestVisible;
                if (RequestBlock.IsVisible)
                {
                    RequestType.Text = _currentModel.RequestType;
                    RequestStatus.Text = _currentModel.RequestStatus;
                    ReminderOrRequestBlock.IsVisible = true;
                }

                ReminderBlock.IsVisible = _currentModel.IsReminderVisible;
                if (ReminderBlock.IsVisible)
                {
                    ReminderLabel.Text = _currentModel.ReminderText;
                    ReminderOrRequestBlock.IsVisible = true;
                }

                // Hidden by default, so a model without an ImagesContainer shows no image grid at
                // all.
                ImagesBlock.IsVisible = false;
                if (_currentModel.ImagesContainer != null)
                {
                    ImagesContainer imagesContainer = _currentModel.ImagesContainer;
                    ImagesBlock.IsVisible = imagesContainer.IsVisible;
                    // The four column widths come from the container and decide how up to four
                    // images share the grid. They are applied even when the container marks the
                    // block as hidden.
                    ImageCol1Definition.Width = imagesContainer.Col1Width;
                    ImageCol2Definition.Width = imagesContainer.Col2Width;
                    ImageCol3Definition.Width = imagesContainer.Col3Width;
                    ImageCol4Definition.Width = imagesContainer.Col4Width;

                    Image1Block.IsVisible = imagesContainer.Image1Visible;
                    if (Image1Block.IsVisible)
                    {
                        // Grid.SetRow and Grid.SetColumn move the block into a cell of its parent
                        // grid, so the container chooses both the layout and which cells are used.
                        Grid.SetRow(Image1Block, imagesContainer.Image1Row);
                        Grid.SetColumn(Image1Block, imagesContainer.Image1Col);
                        Image1.Source = imagesContainer.GetImage1();
                        Image1.Aspect = imagesContainer.Image1Aspect;
                        // The first image asks for 16 units more height than the others. With
                        // ImageHeight 100, Image1 requests 116 while Image2 to Image4 request 100.
                        Image1.HeightRequest = imagesContainer.ImageHeight + 16;
                    }

                    Image2Block.IsVisible = imagesContainer.Image2Visible;
                    if (Image2Block.IsVisible)
                    {
                        Grid.SetRow(Image2Block, imagesContainer.Image2Row);
                        Grid.SetColumn(Image2Block, imagesContainer.Image2Col);
                        Image2.Source = imagesContainer.GetImage2();
                        Image2.Aspect = imagesContainer.Image2Aspect;
                        Image2.HeightRequest = imagesContainer.ImageHeight;
                    }

                    Image3Block.IsVisible = imagesContainer.Image3Visible;
                    if (Image3Block.IsVisible)
                    {
                        Grid.SetRow(Image3Block, imagesContainer.Image3Row);
                        Grid.SetColumn(Image3Block, imagesContainer.Image3Col);
                        Image3.Source = imagesContainer.GetImage3();
                        Image3.Aspect = imagesContainer.Image3Aspect;
                        Image3.HeightRequest = imagesContainer.ImageHeight;
                    }

                    Image4Block.IsVisible = imagesContainer.Image4Visible;
                    if (Image4Block.IsVisible)
                    {
                        Grid.SetRow(Image4Block, imagesContainer.Image4Row);
                        Grid.SetColumn(Image4Block, imagesContainer.Image4Col);
                        Image4.Source = imagesContainer.GetImage4();
                        Image4.Aspect = imagesContainer.Image4Aspect;
                        Image4.HeightRequest = imagesContainer.ImageHeight;
                    }

                    // The show-more block takes the fourth image's row, column and height, so when
                    // ShowMoreVisible is set it sits in that same cell. Its position and text are
                    // updated even while it is hidden.
                    Grid.SetRow(ShowMoreBlock, _currentModel.ImagesContainer.Image4Row);
                    Grid.SetColumn(ShowMoreBlock, _currentModel.ImagesContainer.Image4Col);
                    ShowMoreBlock.HeightRequest = imagesContainer.ImageHeight;
                    ShowMoreBlock.IsVisible = imagesContainer.ShowMoreVisible;
                    ShowMore.Text = imagesContainer.ShowMoreText;
                }

                // The entity fields are filled only when the block is shown and
                // SingleEntityContainer exists; otherwise the labels keep earlier values.
                SingleEntityBlock.IsVisible = _currentModel.IsSingleEntityVisible;
                if (SingleEntityBlock.IsVisible)
                    if (_currentModel.SingleEntityContainer != null)
                    {
                        SingleEntityImage.Source = _currentModel.SingleEntityContainer.GetImage();
                        SingleEntityName.Text = _currentModel.SingleEntityContainer.EntityName;
                        SingleEntitySubTitle.Text = _currentModel.SingleEntityContainer.EntitySubTitle;
                    }

                // The text is always written, while a separate flag decides whether the label
                // shows.
                SharedWith.Text = _currentModel.SharedWith;
                SharedWith.IsVisible = _currentModel.IsSharedWithVisible;

                // Follows the same ReshareVisible flag as the reshare container. The text is left
                // unchanged when ReshareContainer is null.
                ReshareWith.IsVisible = _currentModel.ReshareVisible;
                if (ReshareWith.IsVisible)
                    if (_currentModel.ReshareContainer != null) ReshareWith.Text = _currentModel.ReshareContainer.SharedWith;

                PostBottomBarContainer bottomBar = _currentModel?.BottomBar;
                // The bottom bar stays hidden unless a container exists and reports itself
                // visible. Its inner blocks are updated only in that case.
                BottomBar.IsVisible = false;
                if (bottomBar != null)
                {
                    BottomBar.IsVisible = bottomBar.IsVisible;
                    if (BottomBar.IsVisible)
                    {
                        LikeBlock.IsVisible = bottomBar.IsLikeVisible;
                        if (LikeBlock.IsVisible)
                        {
                            // Like and comment counts are assigned as given, while attachment and
                            // entity counts are turned into text with ToString below.
                            LikeIcon.IconStream = bottomBar.LikeIcon;
                            LikeCount.Text = bottomBar.LikeCount;
                        }

                        CommentsBlock.IsVisible = bottomBar.IsCommentsVisible;
                        if (CommentsBlock.IsVisible) CommentsCount.Text = bottomBar.CommentCount;

                        // Only visibility is set for the reshare action; it has no count to show.
                        ReshareBlock.IsVisible = bottomBar.IsReshareVisible;

                        AttachmentsBlock.IsVisible = bottomBar.IsAttachmentsVisible;
                        if (AttachmentsBlock.IsVisible) AttachmentsCount.Text = bottomBar.AttachmentCount.ToString();

                        EntitiesBlock.IsVisible = bottomBar.IsEntitiesVisible;
                        if (EntitiesBlock.IsVisible) EntitiesCount.Text = bottomBar.EntityCount.ToString();

                        MoreBlock.IsVisible = bottomBar.IsMoreOptionsVisible;
                    }
                }
            }
        }

        #endregion
    }
}
