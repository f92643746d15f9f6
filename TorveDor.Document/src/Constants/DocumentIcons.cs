/*
 * Maps document icons to dotted names of SVG files under TorveDor.Document.Assets.Icons, in
 * embedded resource name form. Callers read these static fields directly wherever an icon is
 * needed.
 */
namespace TorveDor.Document.Constants
{
    public static class DocumentIcons
    {
        public static string Document = "TorveDor.Document.Assets.Icons.Document.svg";
        public static string Notes = "TorveDor.Document.Assets.Icons.Notes.svg";
        public static string Draft = "TorveDor.Document.Assets.Icons.Draft.svg";
        /// <summary>
        /// These two values spell CheckIn and CheckOut with a capital letter the field names lack,
        /// so follow the values' casing when renaming the asset files.
        /// </summary>
        public static string Checkin = "TorveDor.Document.Assets.Icons.CheckIn.svg";
        public static string Checkout = "TorveDor.Document.Assets.Icons.CheckOut.svg";
        public static string Archive = "TorveDor.Document.Assets.Icons.Archive.svg";
        public static string Approve = "TorveDor.Document.Assets.Icons.Approve.svg";
        public static string Reject = "TorveDor.Document.Assets.Icons.Reject.svg";
        public static string Restore = "TorveDor.Document.Assets.Icons.Restore.svg";
        public static string OpenSideBar = "TorveDor.Document.Assets.Icons.OpenSideBar.svg";
        public static string CloseSideBar = "TorveDor.Document.Assets.Icons.CloseSideBar.svg";
        public static string ListView = "TorveDor.Document.Assets.Icons.ListView.svg";
        public static string SummaryView = "TorveDor.Document.Assets.Icons.SummaryView.svg";
    }
}
