/*
 * Adds a document's title, link, text and image source to the inherited EntityValue.
 */
namespace CyveTix.App.DataModels.Chat
{
    public class DocInfoData : EntityInfoBase
    {
        public string DocTitle { get; set; }
        public string DocLink { get; set; }
        public string DocText { get; set; }
        public string DocImgSrc { get; set; }
    }
}
