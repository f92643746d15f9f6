/*
 * Represents one timeline post and answers questions about what is attached to it. Attachments
 * arrive in AttachedObjects as arrays tagged with a SocialAttachmentType and holding Items. The
 * helper methods filter these arrays by type to fetch, count or pick attachments, and each treats
 * a null AttachedObjects as having no attachments. AttachmentTypeIsSupportedInApp is static and
 * asks NavigationService whether it can navigate to the entity matching a type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveTix.App.Helpers;
using CyveTix.Helpers;
using TorveDor.Social.Helpers;

namespace TorveDor.Social.Models
{
    /// <summary>
    /// Derives from BaseSocialAttachedObject, so a post can itself sit in an attached-object list.
    /// </summary>
    public class SocialPost: BaseSocialAttachedObject
    {

        public List<SocialSharedWith> SharedWith;
        public string Identifier
        {
            get;
            set;
        }

        public string Content
        {
            get;
            set;
        }

        public bool IsHtmlContent
        {
            get;
            set;
        }

        public List<SocialContentBlock> ContentBlocks { get; set; }
        public string SharedWithLabel { get; set; }
        public bool SenderIsGroup { get; set; }
        public string SenderName { get; set; }
        public string SenderImageURL { get; set; }
        public int SenderResId { get; set; }
        public Guid? SenderGroupId { get; set; }
        public string CreatedDateUnformatted { get; set; }
        public DateTime CreatedDate
        {
            get;
            set;
        }

        public string CreatedDateFormatted
        {
            get;
            set;
        }

        public DateTime ModifiedDate
        {
            get;
            set;
        }

        public bool CanDelete
        {
            get;
            set;
        }

        public bool CanHide
        {
            get;
            set;
        }

        public bool CanShare
        {
            get;
            set;
        }

        public bool CanLike
        {
            get;
            set;
        }

        public SocialLikeInfo LikeInfo
        {
            get;
            set;
        }

        public string CreatedByFormatted
        {
            get;
            set;
        }

        public List<SocialComment> Comments
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }

        public PostType Type
        {
            get;
            set;
        }

        public string ViewAllText
        {
            get;
            set;
        }

        public SocialAttachedRequest RequestInfo { get; set; }
        public string DismissCaption { get; set; }
        public List<string> Labels { get; set; }
        public string ParentRequestID { get; set; }
        /// <summary>
        /// Holds another full SocialPost, so posts can nest inside one another to any depth.
        /// </summary>
        public SocialPost OriginalPost { get; set; }

        public List<SocialAttachedArray> AttachedObjects
        {
            get;
            set;
        }

        public string Summary
        {
            get;
            set;
        }

        public string ImageSource
        {
            get;
            set;
        }

        /// <summary>
        /// Single attached object, if present in the incoming serialised data.
        /// </summary>
        public BaseSocialAttachedObject AttachedObject { get; set; }

        public List<BaseSocialAttachedObject> GetAttachmentsOfType(SocialAttachmentType type)
        {
            // Only the first array of the given type is used; items in a second array of the same
            // type are not returned. With no match a fresh empty list is returned.
            var arrayData = AttachedObjects?.FirstOrDefault(x => x.Type == type);
            if (arrayData != null)
                return arrayData.Items;
            else
                return new List<BaseSocialAttachedObject>();
        }

        public bool HasImages()
        {
            // True when the first photo array has at least one item.
            return GetAttachmentsOfType(SocialAttachmentType.photo).Any();
        }

        /// <summary>
        /// Checks if the attachment type can be handled in the app
        /// </summary>
        /// <param name="type">The attachment type</param>
        /// <returns></returns>
        public static bool AttachmentTypeIsSupportedInApp(SocialAttachmentType type)
        {
            // Each entity type needs NavigationService support for its target name; person maps to
            // the "Resource" target.
            if (type == SocialAttachmentType.opportunity && NavigationService.CanNavigateToEntity("Opportunity"))
                return true;

            if (type == SocialAttachmentType.account && NavigationService.CanNavigateToEntity("Account"))
                return true;

            if (type == SocialAttachmentType.document && NavigationService.CanNavigateToEntity("Document"))
                return true;

            if (type == SocialAttachmentType.request && NavigationService.CanNavigateToEntity("Request"))
                return true;

            if (type == SocialAttachmentType.person && NavigationService.CanNavigateToEntity("Resource"))
                return true;

            if (type == SocialAttachmentType.item && NavigationService.CanNavigateToEntity("Item"))
                return true;

            // URLs need no navigation check and are always supported; every other type, photo and
            // poll included, returns false.
            if (type == SocialAttachmentType.url)
                return true;

            return false;
        }

        public int CountAttachedEntities()
        {
            var cnt = 0;
            // Posts of type groupInfo, reminder or request always count zero, whatever is
            // attached.
            if (AttachedObjects != null && !(Type == PostType.groupInfo || Type == PostType.reminder || Type == PostType.request))
            {
                // Sums the items of every array except photo, url, attachment and poll; e.g.
                // account with 2 items, photo with 3 and document with 1 gives 3.
                foreach (var array in (AttachedObjects.Where(x => x.Type != SocialAttachmentType.photo && x.Type != SocialAttachmentType.url && x.Type != SocialAttachmentType.attachment && x.Type != SocialAttachmentType.poll)))
                {
                    cnt += array.Items.Count;
                }
            }
            return cnt;
        }

        public int CountAttachments()
        {
            var cnt = 0;

            if (AttachedObjects == null)
                return cnt;

            // Counts files only, summed over every attachment-typed array.
            foreach (var array in (AttachedObjects.Where(x => x.Type == SocialAttachmentType.attachment)))
            {
                cnt += array.Items.Count;
            }

            return cnt;
        }

        public SocialAttachedURL GetFirstVideo()
        {
            foreach (var item in AttachedObjects ?? new List<SocialAttachedArray>())
            {
                // Null entries are skipped; url arrays are scanned in list order, and the first
                // item that is a SocialAttachedURL with IsVideo set is returned.
                if (item != null && item.Type == SocialAttachmentType.url)
                {
                    var objectType = item.Items.FirstOrDefault(f => f is SocialAttachedURL && ((SocialAttachedURL)f).IsVideo);
                    if (objectType != null)
                    {
                        return objectType as SocialAttachedURL;
                    }
                }
            }

            return null;
        }

        public BaseSocialAttachedObject GetSingleEntity()
        {
            var entities = new List<BaseSocialAttachedObject>();

            foreach (var item in AttachedObjects ?? new List<SocialAttachedArray>())
            {
                // This filter differs from CountAttachedEntities: url items are included, group
                // items are excluded, and the post type is not checked.
                if (item.Type != SocialAttachmentType.photo && item.Type != SocialAttachmentType.group && item.Type != SocialAttachmentType.attachment && item.Type != SocialAttachmentType.poll)
                {
                    foreach (var ent in item.Items)
                    {
                        entities.Add(ent);
                    }
                }
            }

            // Returns an entity only when exactly one qualifies; e.g. one account plus one url
            // gives two, so null.
            if (entities.Count != 1)
                return null;

            return entities.First();
        }
    }
}
