/*
 * Lists the embedded-resource names of the general SVG icons, one static string per file in
 * Assets/Icons, sorted by name. Each value is the root namespace, the folder path joined with dots
 * and the file name. Resource lookup by name matches case exactly, so every string must follow its
 * file's spelling letter for letter.
 */
namespace CyveTix.App.Constants
{
    /// <summary>
    /// Manifest resource names of the framework's embedded SVG icons (Assets/Icons).
    /// </summary>
    public static class CoreIcons
    {
        /// <summary>
        /// These are static fields rather than constants. A value assigned at run time therefore
        /// replaces the name for every later reader, and the strings cannot be used where C# needs
        /// a constant, such as attribute arguments or switch case labels.
        /// </summary>
        public static string AddChat = "CyveTix.App.Assets.Icons.AddChat.svg";
        /// <summary>
        /// Each direction has its own file and field, so ArrowLeft and ArrowRight load two
        /// different resources.
        /// </summary>
        public static string ArrowLeft = "CyveTix.App.Assets.Icons.ArrowLeft.svg";
        public static string ArrowRight = "CyveTix.App.Assets.Icons.ArrowRight.svg";
        /// <summary>
        /// Ascending, Descending and Sort are three separate resources, and choosing between them
        /// is left to the code that uses them.
        /// </summary>
        public static string Ascending = "CyveTix.App.Assets.Icons.Ascending.svg";
        /// <summary>
        /// The field name matches the file name, including the capital S in BackSpace.
        /// </summary>
        public static string BackSpace = "CyveTix.App.Assets.Icons.BackSpace.svg";
        public static string Banana = "CyveTix.App.Assets.Icons.Banana.svg";
        /// <summary>
        /// Bell and BellNo are distinct files, and the No suffix is part of the file name itself.
        /// </summary>
        public static string Bell = "CyveTix.App.Assets.Icons.Bell.svg";
        public static string BellNo = "CyveTix.App.Assets.Icons.BellNo.svg";
        public static string Bone = "CyveTix.App.Assets.Icons.Bone.svg";
        public static string Bug = "CyveTix.App.Assets.Icons.Bug.svg";
        public static string CalvetroBrowser = "CyveTix.App.Assets.Icons.CalvetroBrowser.svg";
        public static string CalvetroLogo = "CyveTix.App.Assets.Icons.CalvetroLogo.svg";
        public static string Camera = "CyveTix.App.Assets.Icons.Camera.svg";
        public static string Cancel = "CyveTix.App.Assets.Icons.Cancel.svg";
        public static string Carrot = "CyveTix.App.Assets.Icons.Carrot.svg";
        public static string Catfoot = "CyveTix.App.Assets.Icons.Catfoot.svg";
        public static string Chat = "CyveTix.App.Assets.Icons.Chat.svg";
        /// <summary>
        /// Like the arrows, the four chevrons are one file per direction: Down, Left, Right and Up.
        /// </summary>
        public static string ChevronDown = "CyveTix.App.Assets.Icons.ChevronDown.svg";
        public static string ChevronLeft = "CyveTix.App.Assets.Icons.ChevronLeft.svg";
        public static string ChevronRight = "CyveTix.App.Assets.Icons.ChevronRight.svg";
        public static string ChevronUp = "CyveTix.App.Assets.Icons.ChevronUp.svg";
        public static string CircleAsterisk = "CyveTix.App.Assets.Icons.CircleAsterisk.svg";
        public static string CircleHelp = "CyveTix.App.Assets.Icons.CircleHelp.svg";
        public static string CircleInfo = "CyveTix.App.Assets.Icons.CircleInfo.svg";
        public static string Clover = "CyveTix.App.Assets.Icons.Clover.svg";
        public static string Delete = "CyveTix.App.Assets.Icons.Delete.svg";
        public static string Demo = "CyveTix.App.Assets.Icons.Demo.svg";
        public static string Descending = "CyveTix.App.Assets.Icons.Descending.svg";
        public static string Dino = "CyveTix.App.Assets.Icons.Dino.svg";
        public static string Document = "CyveTix.App.Assets.Icons.Document.svg";
        public static string Drama = "CyveTix.App.Assets.Icons.Drama.svg";
        public static string EasterEgg = "CyveTix.App.Assets.Icons.EasterEgg.svg";
        public static string Edit = "CyveTix.App.Assets.Icons.Edit.svg";
        public static string Enlarge = "CyveTix.App.Assets.Icons.Enlarge.svg";
        public static string ExternalLink = "CyveTix.App.Assets.Icons.ExternalLink.svg";
        /// <summary>
        /// Eye and Hide load two different resources.
        /// </summary>
        public static string Eye = "CyveTix.App.Assets.Icons.Eye.svg";
        public static string Facepalm = "CyveTix.App.Assets.Icons.Facepalm.svg";
        public static string Flag = "CyveTix.App.Assets.Icons.Flag.svg";
        public static string Folder = "CyveTix.App.Assets.Icons.Folder.svg";
        public static string Frankenstein = "CyveTix.App.Assets.Icons.Frankenstein.svg";
        public static string Ghost = "CyveTix.App.Assets.Icons.Ghost.svg";
        public static string Hamburger = "CyveTix.App.Assets.Icons.Hamburger.svg";
        public static string Hide = "CyveTix.App.Assets.Icons.Hide.svg";
        public static string Home = "CyveTix.App.Assets.Icons.Home.svg";
        public static string HorizontalDots = "CyveTix.App.Assets.Icons.HorizontalDots.svg";
        /// <summary>
        /// Hyperlink and Link name two different files, despite their similar names.
        /// </summary>
        public static string Hyperlink = "CyveTix.App.Assets.Icons.Hyperlink.svg";
        public static string Link = "CyveTix.App.Assets.Icons.Link.svg";
        public static string Lock = "CyveTix.App.Assets.Icons.Lock.svg";
        public static string Logout = "CyveTix.App.Assets.Icons.Logout.svg";
        public static string Mail = "CyveTix.App.Assets.Icons.Mail.svg";
        public static string Mandatory = "CyveTix.App.Assets.Icons.Mandatory.svg";
        /// <summary>
        /// MenuMore, MenuMoreDark and MenuMoreSelect are three files. The Dark and Select suffixes
        /// belong to their file names, so each variant is loaded on its own.
        /// </summary>
        public static string MenuMore = "CyveTix.App.Assets.Icons.MenuMore.svg";
        public static string MenuMoreDark = "CyveTix.App.Assets.Icons.MenuMoreDark.svg";
        public static string MenuMoreSelect = "CyveTix.App.Assets.Icons.MenuMoreSelect.svg";
        public static string MobilePhone = "CyveTix.App.Assets.Icons.MobilePhone.svg";
        public static string Navigate = "CyveTix.App.Assets.Icons.Navigate.svg";
        public static string Ninja = "CyveTix.App.Assets.Icons.Ninja.svg";
        public static string NoEntry = "CyveTix.App.Assets.Icons.NoEntry.svg";
        /// <summary>
        /// OK, PIN and QRCode keep their files' upper-case letters; lower-casing any of them gives
        /// a name that matches no resource.
        /// </summary>
        public static string OK = "CyveTix.App.Assets.Icons.OK.svg";
        public static string PIN = "CyveTix.App.Assets.Icons.PIN.svg";
        public static string PaperClip = "CyveTix.App.Assets.Icons.PaperClip.svg";
        public static string Paperplane = "CyveTix.App.Assets.Icons.Paperplane.svg";
        public static string Phone = "CyveTix.App.Assets.Icons.Phone.svg";
        public static string Plus = "CyveTix.App.Assets.Icons.Plus.svg";
        public static string QRCode = "CyveTix.App.Assets.Icons.QRCode.svg";
        public static string Rabbit = "CyveTix.App.Assets.Icons.Rabbit.svg";
        public static string Refresh = "CyveTix.App.Assets.Icons.Refresh.svg";
        public static string Reset = "CyveTix.App.Assets.Icons.Reset.svg";
        public static string Role = "CyveTix.App.Assets.Icons.Role.svg";
        public static string Search = "CyveTix.App.Assets.Icons.Search.svg";
        public static string Settings = "CyveTix.App.Assets.Icons.Settings.svg";
        public static string Signpost = "CyveTix.App.Assets.Icons.Signpost.svg";
        public static string Sock = "CyveTix.App.Assets.Icons.Sock.svg";
        public static string Sort = "CyveTix.App.Assets.Icons.Sort.svg";
        public static string Star = "CyveTix.App.Assets.Icons.Star.svg";
        public static string StopWatch = "CyveTix.App.Assets.Icons.StopWatch.svg";
        public static string TriangleRight = "CyveTix.App.Assets.Icons.TriangleRight.svg";
        public static string Trumpet = "CyveTix.App.Assets.Icons.Trumpet.svg";
        public static string Unicorn = "CyveTix.App.Assets.Icons.Unicorn.svg";
        public static string VerticalDots = "CyveTix.App.Assets.Icons.VerticalDots.svg";
        public static string Video = "CyveTix.App.Assets.Icons.Video.svg";
        public static string Warning = "CyveTix.App.Assets.Icons.Warning.svg";
        /// <summary>
        /// A new icon needs its SVG file embedded as a resource as well as a field here, because
        /// the field alone gives a name that no resource carries. Inserting it at its letter keeps
        /// the list sorted, although the lookup itself does not depend on the order.
        /// </summary>
        public static string Website = "CyveTix.App.Assets.Icons.Website.svg";
    }
}
