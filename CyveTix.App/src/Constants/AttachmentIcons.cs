/*
 * Names the embedded SVG icons for attachment types. Each value joins the root namespace, the
 * Assets.Icons.Attachments folder path and the file name with dots, which is the form an embedded
 * resource's name takes, so renaming or moving an SVG means changing its string to match, letter
 * case included.
 */
namespace CyveTix.App.Constants
{
    /// <summary>
    /// Manifest resource names of the embedded SVG icons for attachment file types.
    /// </summary>
    public static class AttachmentIcons
    {
        public static string Acrobat = "CyveTix.App.Assets.Icons.Attachments.Acrobat.svg";
        public static string Code = "CyveTix.App.Assets.Icons.Attachments.Code.svg";
        public static string Default = "CyveTix.App.Assets.Icons.Attachments.Default.svg";
        public static string Excel = "CyveTix.App.Assets.Icons.Attachments.Excel.svg";
        public static string Picture = "CyveTix.App.Assets.Icons.Attachments.Picture.svg";
        public static string PowerPoint = "CyveTix.App.Assets.Icons.Attachments.PowerPoint.svg";
        public static string Text = "CyveTix.App.Assets.Icons.Attachments.Text.svg";
        public static string Word = "CyveTix.App.Assets.Icons.Attachments.Word.svg";
        public static string Zip = "CyveTix.App.Assets.Icons.Attachments.Zip.svg";
    }
}
