/*
 * Works out what a post's bottom bar shows from one SocialPost: like count and icon, comment
 * count, attachment and entity counts, and which sections are visible. The constructor sets each
 * visibility flag once and fills in the counts. The public Update methods can be called again
 * later to refresh the values from the same post reference.
 */
using System.IO;
using CyveTix.App.Helpers;
using CyveTix.Synergy.Interfaces;
using TorveDor.Social.Constants;
using TorveDor.Social.Models;
using Xamarin.Forms;

namespace TorveDor.Social.Controls
{
    public class PostBottomBarContainer
    {
        readonly SocialPost _post;

        public PostBottomBarContainer(SocialPost post, IApplicationInfo applicationInfo)
        {
            _post = post;

            // Likes show only when all three checks pass, and UpdateLikes runs only then because
            // it reads LikeInfo without a null check.
            if (post.CanLike &&
                post.LikeInfo != null &&
                applicationInfo.ServerInfo.ServerVersion >= 260.0)
            {
                IsLikeVisible = true;
                UpdateLikes();
            }
            else
            {
                IsLikeVisible = false;
            }

            if (post.Comments != null)
            {
                // UpdateComments reads Comments.Count, so it must only run once Comments is known
                // to be non-null.
                UpdateComments();
                IsCommentsVisible = true;
            }
            else
            {
                IsCommentsVisible = false;
            }

            IsReshareVisible = post.CanShare;
            IsMoreOptionsVisible = post.CanDelete || post.CanHide;

            UpdateAttachmentsAndEntities();

            IsVisible = true;
        }

        public string LikeCount { get; private set; }

        public string CommentCount { get; private set; }

        public Stream LikeIcon { get; private set; }

        public int AttachmentCount { get; private set; }

        public int EntityCount { get; private set; }

        public bool IsLikeVisible { get; private set; }

        public bool IsCommentsVisible { get; private set; }

        public bool IsReshareVisible { get; private set; }

        public bool IsVisible { get; set; }

        public bool IsMoreOptionsVisible { get; private set; }

        public bool IsEntitiesVisible { get; private set; }

        public bool IsAttachmentsVisible { get; private set; }

        public void UpdateLikes()
        {
            // A count of 3 gives "3", while 0 gives an empty string rather than "0".
            LikeCount = _post.LikeInfo.NumberOfLikes > 0 ? _post.LikeInfo.NumberOfLikes.ToString() : string.Empty;
            // Requires LikeInfo to be non-null; LikeStatus picks the filled icon over the outline
            // one.
            LikeIcon = _post.LikeInfo.LikeStatus ? SvgIconLoader.GetStream(GetType(), SocialIcons.LikeFilled) : SvgIconLoader.GetStream(GetType(), SocialIcons.Like);
        }

        public void UpdateComments()
        {
            var count = _post.Comments.Count;
            CommentCount = count > 0 ? count.ToString() : string.Empty;
        }

        public void UpdateAttachmentsAndEntities()
        {
            EntityCount = _post.CountAttachedEntities();
            // Each section is visible only when its count is above zero.
            IsEntitiesVisible = EntityCount > 0;

            AttachmentCount = _post.CountAttachments() ;
            IsAttachmentsVisible = AttachmentCount > 0;
        }

        public void Hide()
        {
            // Only the overall flag is cleared; the per-section flags keep their values.
            IsVisible = false;
        }
    }
}
