/*
 * Checks the post helpers that read AttachedObjects, a list of typed arrays. Photos and file
 * attachments are kept apart from linked entities such as accounts and documents. GetSingleEntity
 * returns an entity only when exactly one is linked. Request, reminder and group-info posts count
 * no entities, and GetFirstVideo returns the first URL flagged as a video. Objects with default
 * values are enough, because the helpers go by array type and flags.
 */
using System.Collections.Generic;
using TorveDor.Social.Helpers;
using TorveDor.Social.Models;
using Xunit;

namespace TorveDor.Social.Tests
{
    /// <summary>
    /// The counts and the single linked entity that a feed cell shows under a post.
    /// </summary>
    public class SocialPostTests
    {
        /// <summary>
        /// Inside this class the name Array hides System.Array; it only wraps the items in an array
        /// of the given type.
        /// </summary>
        private static SocialAttachedArray Array(SocialAttachmentType type, params BaseSocialAttachedObject[] items)
        {
            return new SocialAttachedArray { Type = type, Items = new List<BaseSocialAttachedObject>(items) };
        }

        private static SocialPost Post(PostType type, params SocialAttachedArray[] arrays)
        {
            return new SocialPost { Type = type, AttachedObjects = new List<SocialAttachedArray>(arrays) };
        }

        [Fact]
        public void OneLinkedEntityIsTheSingleEntityBesidePhotosAndFiles()
        {
            var account = new SocialAttachedAccount();
            var post = Post(PostType.normal,
                Array(SocialAttachmentType.photo, new SocialAttachedPhoto(), new SocialAttachedPhoto()),
                Array(SocialAttachmentType.attachment, new SocialAttachedAttachment()),
                Array(SocialAttachmentType.account, account));

            // The two photos and the file are not linked entities, so the account is the single
            // entity. CountAttachments gives 1 from the one file, so the two photos are not in
            // that count.
            Assert.Same(account, post.GetSingleEntity());
            Assert.Equal(1, post.CountAttachedEntities());
            Assert.Equal(1, post.CountAttachments());
        }

        [Fact]
        public void TwoLinkedEntitiesGiveNoSingleEntityButCountBoth()
        {
            var post = Post(PostType.normal,
                Array(SocialAttachmentType.account, new SocialAttachedAccount()),
                Array(SocialAttachmentType.document, new SocialAttachedDocument()));

            // With two linked entities of different kinds there is no single entity, but both are
            // counted.
            Assert.Null(post.GetSingleEntity());
            Assert.Equal(2, post.CountAttachedEntities());
        }

        [Fact]
        public void RequestsRemindersAndGroupNewsCountNoEntities()
        {
            // Even with a request attached, each of these post types counts zero entities.
            foreach (var type in new[] { PostType.request, PostType.reminder, PostType.groupInfo })
            {
                var post = Post(type, Array(SocialAttachmentType.request, new SocialAttachedRequest()));
                Assert.Equal(0, post.CountAttachedEntities());
            }
        }

        [Fact]
        public void TheFirstVideoLinkIsFoundAmongPlainLinks()
        {
            var video = new SocialAttachedURL { IsVideo = true };
            var post = Post(PostType.normal, Array(SocialAttachmentType.url, new SocialAttachedURL(), video));

            Assert.Same(video, post.GetFirstVideo());
            // A post with only plain links gives null.
            Assert.Null(Post(PostType.normal, Array(SocialAttachmentType.url, new SocialAttachedURL())).GetFirstVideo());
        }
    }
}
