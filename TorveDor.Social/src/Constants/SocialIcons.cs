/*
 * Holds the names of the SVG icons used by the social module, one static string per icon. Each
 * value is a dotted path made of the module's namespace, an Assets.Icons segment and the file
 * name, the form .NET uses for embedded resource names, so moving or renaming an icon file means
 * changing its string here.
 */
namespace TorveDor.Social.Constants
{
    public static class SocialIcons
    {
        public static string Calendar = "TorveDor.Social.Assets.Icons.Calendar.svg";
        public static string TimeLine = "TorveDor.Social.Assets.Icons.Timeline.svg";
        public static string Groups = "TorveDor.Social.Assets.Icons.Groups.svg";
        public static string Like = "TorveDor.Social.Assets.Icons.Like.svg";
        public static string LikeFilled = "TorveDor.Social.Assets.Icons.LikeFilled.svg";
        public static string Comment = "TorveDor.Social.Assets.Icons.Comment.svg";
        public static string CommentWithReply = "TorveDor.Social.Assets.Icons.CommentWithReply.svg";
        public static string Post = "TorveDor.Social.Assets.Icons.Post.svg";
        public static string News = "TorveDor.Social.Assets.Icons.News.svg";
        public static string Reshare = "TorveDor.Social.Assets.Icons.Reshare.svg";
        public static string Account = "TorveDor.Social.Assets.Icons.Account.svg";
        public static string Document = "TorveDor.Social.Assets.Icons.Document.svg";
        public static string Request = "TorveDor.Social.Assets.Icons.Request.svg";
        public static string Opportunity = "TorveDor.Social.Assets.Icons.Opportunity.svg";
        public static string Employee = "TorveDor.Social.Assets.Icons.Employee.svg";
        public static string Item = "TorveDor.Social.Assets.Icons.Item.svg";
        public static string Project = "TorveDor.Social.Assets.Icons.Project.svg";
        public static string Video = "TorveDor.Social.Assets.Icons.Video.svg";
        /// <summary>
        /// The JoinGroup field points at EnterGroup.svg, so the field name and the file name
        /// differ; renaming the asset means editing this string, not the field.
        /// </summary>
        public static string JoinGroup = "TorveDor.Social.Assets.Icons.EnterGroup.svg";
        public static string LeaveGroup = "TorveDor.Social.Assets.Icons.LeaveGroup.svg";
        public static string Paperplane = "TorveDor.Social.Assets.Icons.Paperplane.svg";
    }
}
