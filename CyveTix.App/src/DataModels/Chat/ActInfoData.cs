/*
 * Holds one Acc entry's details, adding title, link, image with default flag, type, email and
 * phone to EntityInfoBase.
 */
namespace CyveTix.App.DataModels.Chat
{
    public class ActInfoData : EntityInfoBase
    {
        public string AccTitle { get; set; }
        public string AccLink { get; set; }
        public string AccImgSrc { get; set; }
        public bool IsDefaultImg { get; set; }
        public string AccType { get; set; }
        public string AccEmail { get; set; }
        public string AccPhone { get; set; }
    }
}
