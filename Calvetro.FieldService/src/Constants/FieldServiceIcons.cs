/*
 * Maps short icon names to the resource names of SVG files stored in the assembly under
 * Assets/Icons. Code such as the to-do cell model passes these strings to SvgIconLoader.GetStream
 * together with a type, and gets back a stream for an image.
 */
namespace Calvetro.FieldService.Constants
{
    /// <summary>
    /// Each value follows the .NET embedded-resource naming pattern: root namespace, then the
    /// folder path with dots, then the file name. Moving, renaming or re-casing an SVG under
    /// Assets/Icons changes its resource name, and the matching string here must change with it,
    /// because resource names are compared exactly.
    /// </summary>
    public static class FieldServiceIcons
    {
        public static string TodoList = "Calvetro.FieldService.Assets.Icons.TodoList.svg";
        public static string Conflicts = "Calvetro.FieldService.Assets.Icons.Conflicts.svg";
        public static string MasterData = "Calvetro.FieldService.Assets.Icons.MasterData.svg";
        public static string CircleDownload = "Calvetro.FieldService.Assets.Icons.CircleDownload.svg";
        public static string CircleOK = "Calvetro.FieldService.Assets.Icons.CircleOK.svg";
        public static string CircleDelete = "Calvetro.FieldService.Assets.Icons.CircleDelete.svg";
        public static string CircleLamp = "Calvetro.FieldService.Assets.Icons.CircleLamp.svg";
        public static string SearchOnline = "Calvetro.FieldService.Assets.Icons.SearchOnline.svg";
        public static string Offline = "Calvetro.FieldService.Assets.Icons.Offline.svg";
        public static string Online = "Calvetro.FieldService.Assets.Icons.Online.svg";
        public static string Disconnected = "Calvetro.FieldService.Assets.Icons.Disconnected.svg";
        public static string Clock = "Calvetro.FieldService.Assets.Icons.Clock.svg";
        public static string Config = "Calvetro.FieldService.Assets.Icons.Config.svg";
        public static string Contracts = "Calvetro.FieldService.Assets.Icons.Contracts.svg";
        public static string SignNow = "Calvetro.FieldService.Assets.Icons.SignNow.svg";
        public static string SignList = "Calvetro.FieldService.Assets.Icons.SignList.svg";
        public static string SignAdd = "Calvetro.FieldService.Assets.Icons.SignAdd.svg";
        public static string SignRemove = "Calvetro.FieldService.Assets.Icons.SignRemove.svg";
        public static string Torchlight = "Calvetro.FieldService.Assets.Icons.Torchlight.svg";
        public static string Maps = "Calvetro.FieldService.Assets.Icons.Maps.svg";
        public static string Remark = "Calvetro.FieldService.Assets.Icons.Remark.svg";
        public static string Box = "Calvetro.FieldService.Assets.Icons.Box.svg";
        /// <summary>
        /// The "_No" entries are separate SVG files, not variants drawn from the base icon, so each
        /// one must exist as its own embedded resource.
        /// </summary>
        public static string Box_No = "Calvetro.FieldService.Assets.Icons.Box_No.svg";
        public static string TextItem = "Calvetro.FieldService.Assets.Icons.TextItem.svg";
        public static string TextItem_No = "Calvetro.FieldService.Assets.Icons.TextItem_No.svg";
        public static string Batch = "Calvetro.FieldService.Assets.Icons.Batch.svg";
        public static string Batch_No = "Calvetro.FieldService.Assets.Icons.Batch_No.svg";
        public static string Barcode = "Calvetro.FieldService.Assets.Icons.Barcode.svg";
        public static string Barcode_No = "Calvetro.FieldService.Assets.Icons.Barcode_No.svg";
        public static string Hourglass = "Calvetro.FieldService.Assets.Icons.Hourglass.svg";
        public static string Toggle = "Calvetro.FieldService.Assets.Icons.Toggle.svg";
        public static string RatingHappy = "Calvetro.FieldService.Assets.Icons.RatingHappy.svg";
        public static string RatingMellow = "Calvetro.FieldService.Assets.Icons.RatingMellow.svg";
        public static string RatingSad = "Calvetro.FieldService.Assets.Icons.RatingSad.svg";
        /// <summary>
        /// Fields are plain static strings rather than const, so they are read at run time and are
        /// not copied into callers when they compile.
        /// </summary>
        public static string Sync = "Calvetro.FieldService.Assets.Icons.Sync.svg";
    }
}
