/*
 * Builds a display row for one attachment in a list. Assigning AttachmentFileExtension is the only
 * place in this class that sets IconName and Color, which it does by choosing an icon constant and
 * a color resource by file type. The extension is matched after leading dots are stripped, so
 * ".docx" and "docx" both give the Word icon. Any extension outside the listed groups gets the
 * default icon and color.
 */
using System;
using CyveTix.App.Constants;
using Xamarin.Forms;

namespace TorveDor.Document.Models
{
    public class AttachmentListItem
    {
        private string _attachmentFileExtension;

        public Guid Id { get; set; }

        public Guid? DocumentId { get; set; }

        public string AttachmentFileName { get; set; }

        public AttachmentType AttachmentType { get; set; }

        public string AttachmentURL { get; set; }

        /// <summary>
        /// Setting this property has side effects. IconName and Color stay null and the default
        /// Color until an extension is assigned, so read or bind them only after this setter has
        /// run.
        /// </summary>
        public string AttachmentFileExtension
        {
            get => _attachmentFileExtension;
            set
            {
                _attachmentFileExtension = value;

                // The value must not be null, since TrimStart is called on it. TrimStart removes
                // every leading dot, so "..zip" is matched as "zip". Matching is case-sensitive:
                // "PDF" does not hit the "pdf" case and gets the default icon.
                switch (value.TrimStart('.'))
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
                        IconName = AttachmentIcons.Code;
                        // Each branch casts a resource looked up by key in the running
                        // application's resources. Application.Current must therefore be set, and
                        // it must hold a Color under every key used here, including
                        // AttachmentDefault.
                        Color = (Color)Application.Current.Resources["AttachmentCode"];
                        break;

                    case "pdf":
                        IconName = AttachmentIcons.Acrobat;
                        Color = (Color)Application.Current.Resources["AttachmentAcrobat"];
                        break;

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
                        IconName = AttachmentIcons.Picture;
                        Color = (Color)Application.Current.Resources["AttachmentPicture"];
                        break;

                    case "docx":
                    case "dotx":
                    case "doc":
                    case "dot":
                        IconName = AttachmentIcons.Word;
                        Color = (Color)Application.Current.Resources["AttachmentWord"];
                        break;

                    case "xltx":
                    case "xlsx":
                    case "xls":
                    case "xlt":
                    case "xlm":
                        IconName = AttachmentIcons.Excel;
                        Color = (Color)Application.Current.Resources["AttachmentExcel"];
                        break;

                    case "pptx":
                    case "potx":
                    case "sldx":
                    case "ppt":
                    case "pps":
                    case "pot":
                        IconName = AttachmentIcons.PowerPoint;
                        Color = (Color)Application.Current.Resources["AttachmentPowerPoint"];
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
                        IconName = AttachmentIcons.Zip;
                        Color = (Color)Application.Current.Resources["AttachmentZip"];
                        break;

                    case "log":
                    case "txt":
                        IconName = AttachmentIcons.Text;
                        Color = (Color)Application.Current.Resources["AttachmentText"];
                        break;

                    default:
                        IconName = AttachmentIcons.Default;
                        Color = (Color)Application.Current.Resources["AttachmentDefault"];
                        break;
                }
            }
        }

        /// <summary>
        /// The protected setters let only this class and derived classes change the icon and color,
        /// which keeps them in step with the extension.
        /// </summary>
        public string IconName { get; protected set; }

        public Color Color { get; protected set; }
    }
}
