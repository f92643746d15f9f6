/*
 * Describes one image attachment: id, file name, source and thumbnail, size text and URL, SVG flag
 * with its class, portrait flag, an untyped order id, and double height and width.
 */
namespace CyveTix.App.DataModels.Chat
{
    public class ImageAttachmentData
    {
        public string attachmentID { get; set; }
        public string attachmentFileName { get; set; }
        public string src { get; set; }
        public string thumbnail { get; set; }
        public string imageSize { get; set; }
        public string imageURL { get; set; }
        public bool isSVG { get; set; }
        public string classSVG { get; set; }
        public bool isPortrait { get; set; }
        public object imageOrderId { get; set; }
        public double height { get; set; }
        public double width { get; set; }
    }
}
