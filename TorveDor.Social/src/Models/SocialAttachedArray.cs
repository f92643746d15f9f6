/*
 * Groups attachment items that share one SocialAttachmentType. The constructor starts Items as an
 * empty list, so callers can add items without a null check.
 */
using System.Collections.Generic;
using TorveDor.Social.Helpers;
using Xamarin.Forms;

namespace TorveDor.Social.Models
{
    public class SocialAttachedArray
    {
        public SocialAttachmentType Type { get; set; }
        public List<BaseSocialAttachedObject> Items { get; set; }

        public SocialAttachedArray()
        {
            Items = new List<BaseSocialAttachedObject>();
        }
    }
}
