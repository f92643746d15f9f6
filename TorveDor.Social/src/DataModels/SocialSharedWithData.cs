/*
 * Describes who a post is shared with: the listed identities, a count, extra untyped entries and
 * the captions used to present them.
 */
using System.Collections.Generic;

namespace TorveDor.Social.DataModels
{
    public class SocialSharedWithData
    {
        public List<SocialSharedWithListData> SharedWithList  { get; set; }
        public List<object> MoreInfo { get; set; }
        public int SharedCount { get; set; }
        public string MoreCaption { get; set; }
        public string SharedWithCaption { get; set; }
        public string ExceptionMsg { get; set; }
        public string WrittenForCaption { get; set; }
        public string AndCaption { get; set; }
    }
}
