/*
 * Maps an attachment's file name or extension to the icon stream, theme colour and image flag used
 * to show it. GetmAttachmentVisualModel cuts the extension from a file name and passes it to
 * GetAttachmentVisualModelByExtension, which matches it exactly against several groups and fills a
 * new AttachmentVisualModel. Colours come from Application.Current.Resources, so the application's
 * resources must be loaded and hold a Color under each key before either method runs.
 */
using CyveTix.App.Constants;
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace CyveTix.App.Helpers
{
    public static class AttachmentVisualHelper
    {
        /// <summary>
        /// fileName must not be null, since Split is called on it; for "report.final.pdf" the last
        /// segment "pdf" is used, while "README" has one segment and keeps "nothing", which falls
        /// to the default visuals.
        /// </summary>
        public static AttachmentVisualModel GetmAttachmentVisualModel(string fileName)
        {
            string extension = "nothing";
            var splitted = fileName.Split('.');
            // A leading dot still counts: ".gitignore" splits into "" and "gitignore", so
            // "gitignore" is used.
            if (splitted.Length >= 2)
            {
                extension = splitted[splitted.Length - 1];
            }
            return GetAttachmentVisualModelByExtension(extension);
        }

        /// <summary>
        /// Splitting again on '.' lets callers pass "docx", ".docx" or "file.docx" alike; an empty
        /// string leaves "" and gets the default visuals.
        /// </summary>
        public static AttachmentVisualModel GetAttachmentVisualModelByExtension(string extension)
        {
            var visualModel = new AttachmentVisualModel();
            // Matching is exact and case-sensitive, so "PDF" or "Png" reach the default branch.
            switch (extension.Split('.').Last())
            {
                case "cs":
                case "cc":
                case "js":
                case "html":
                case "xaml":
                case "htm":
                case "css":
                case "sln":
                case "xml":
                case "c":
                case "h":
                    visualModel.Icon = SvgIconLoader.GetStream(AttachmentIcons.Code);
                    visualModel.Color = (Color)Application.Current.Resources["AttachmentCode"];
                    break;
                case "pdf":
                    visualModel.Icon = SvgIconLoader.GetStream(AttachmentIcons.Acrobat);
                    visualModel.Color = (Color)Application.Current.Resources["AttachmentAcrobat"];
                    break;
                // Only this group sets IsImage; every other branch leaves it false.
                case "ai":
                case "jpeg":
                case "tiff":
                case "psd":
                case "bmp":
                case "jpg":
                case "png":
                case "svg":
                case "gif":
                case "tga":
                case "ico":
                case "design":
                    visualModel.Icon = SvgIconLoader.GetStream(AttachmentIcons.Picture);
                    visualModel.Color = (Color)Application.Current.Resources["AttachmentPicture"];
                    visualModel.IsImage = true;
                    break;
                case "docx":
                case "dotx":
                case "doc":
                case "dot":
                    visualModel.Icon = SvgIconLoader.GetStream(AttachmentIcons.Word);
                    visualModel.Color = (Color)Application.Current.Resources["AttachmentWord"];
                    break;
                case "xltx":
                case "xlsx":
                case "xls":
                case "xlt":
                case "xlm":
                    visualModel.Icon = SvgIconLoader.GetStream(AttachmentIcons.Excel);
                    visualModel.Color = (Color)Application.Current.Resources["AttachmentExcel"];
                    break;
                case "pptx":
                case "potx":
                case "sldx":
                case "ppt":
                case "pps":
                case "pot":
                    visualModel.Icon = SvgIconLoader.GetStream(AttachmentIcons.PowerPoint);
                    visualModel.Color = (Color)Application.Current.Resources["AttachmentPowerPoint"];
                    break;
                case "gz":
                case "7z":
                case "zipx":
                case "zip":
                case "cab":
                case "rar":
                case "jar":
                case "tar":
                case "arj":
                case "s7z":
                    visualModel.Icon = SvgIconLoader.GetStream(AttachmentIcons.Zip);
                    visualModel.Color = (Color)Application.Current.Resources["AttachmentZip"];
                    break;
                case "log":
                case "txt":
                    visualModel.Icon = SvgIconLoader.GetStream(AttachmentIcons.Text);
                    visualModel.Color = (Color)Application.Current.Resources["AttachmentText"];
                    break;
                // Anything unmatched, including the "nothing" marker from
                // GetmAttachmentVisualModel, gets the default icon and colour.
                default:
                    visualModel.Icon = SvgIconLoader.GetStream(AttachmentIcons.Default);
                    visualModel.Color = (Color)Application.Current.Resources["AttachmentDefault"];
                    break;
            }
            return visualModel;
        }

        /// <summary>
        /// Result of a lookup: a new instance is built on each call.
        /// </summary>
        public class AttachmentVisualModel
        {
            public Stream Icon { get; set; }

            public Color Color { get; set; }

            public bool IsImage { get; set; }
        }
    }
}
