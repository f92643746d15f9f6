/*
 * Holds the bindable state of one attachment row. The constructor copies the ids, file name and
 * extension from an AttachmentListItem, picks an icon stream and colour from the extension, and
 * wires the delete and tap commands. Both commands hand the row itself to the IAttachmentActions
 * passed in, so deleting and opening happen outside this class. Settable properties raise
 * PropertyChanged only when the new value differs from the stored one.
 */
using System;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.App.Constants;
using System.IO;
using TorveDor.Request.Controls.Cells.CellViews;
using TorveDor.Request.Models;
using System.Windows.Input;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace TorveDor.Request.Controls.Cells.CellModels
{
  public class AttachmentCellModel : BaseCellModel<AttachmentCell>
    {
        /// <summary>
        /// Receives the row on delete or tap. It stays null after the parameterless constructor,
        /// and the handlers use ?. so a null target makes the commands do nothing.
        /// </summary>
        private readonly IAttachmentActions _actions;

        /// <summary>
        /// Leaves every member at its default: no icon, no colour, and DeleteCommand and
        /// TappedCommand are null.
        /// </summary>
        public AttachmentCellModel()
        {

        }

		#region constructor

		public AttachmentCellModel(AttachmentListItem attachmentListItem, bool isEditable, IAttachmentActions actions)
        {
            _actions = actions;

            Id = attachmentListItem.Id;
            DocumentId = attachmentListItem.DocumentId;
            AttachmentFileName = attachmentListItem.AttachmentFileName;
            AttachmentFileExtension = attachmentListItem.AttachmentFileExtension;

            // Runs after AttachmentFileExtension is assigned because SetGlyph reads it; a null
            // extension would throw in TrimStart.
            SetGlyph(AttachmentFileExtension);

            IsDeleteProgressVisible = false;
            // The delete button shows only for editable lists; the progress indicator starts
            // hidden.
            IsDeleteButtonVisible = isEditable;
            DeleteCommand = new Command(HandleDeleteCommand);
            TappedCommand = new Command(HandleTappedCommand);

			IsLoading = false;
		}

		#endregion

		#region bindable properties

		private Guid _id;
        public Guid Id
        {
            get => _id;
            set
            {
                if (_id == value) 
                    return;
                
                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        private Guid? _documentId;
        public Guid? DocumentId
        {
            get => _documentId;
            set
            {
                if (_documentId == value) 
                    return;
                
                _documentId = value;
                OnPropertyChanged(nameof(DocumentId));
            }
        }

        /// <summary>
        /// Get-only and set once in the constructor, so it needs no change notification; the same
        /// holds for AttachmentFileExtension.
        /// </summary>
        public string AttachmentFileName { get; }

        private bool _isDeleteProgressVisible;
        public bool IsDeleteProgressVisible
        {
            get => _isDeleteProgressVisible;
            set
            {
                if (_isDeleteProgressVisible == value) 
                    return;
                
                _isDeleteProgressVisible = value;
                OnPropertyChanged(nameof(IsDeleteProgressVisible));
            }
        }

        private bool _isDeleteButtonVisible;
        public bool IsDeleteButtonVisible
        {
            get => _isDeleteButtonVisible;
            set
            {
                if (_isDeleteButtonVisible == value) 
                    return;
                
                _isDeleteButtonVisible = value;
                OnPropertyChanged(nameof(IsDeleteButtonVisible));
            }
        }

        private Stream _icon;
        public Stream Icon
        {
            get => _icon;
            private set
            {
                // Stream does not override Equals, so this compares references and any new stream
                // counts as a change.
                if (Equals(_icon, value))
                    return;

                _icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        private Color _color;
        public Color Color
        {
            get => _color;
            private set
            {
                if (_color == value)
                    return;

                _color = value;
                OnPropertyChanged(nameof(Color));
            }
        }
        public string AttachmentFileExtension { get; }

        /// <summary>
        /// Calls SvgIconLoader.GetStream on every read of the property.
        /// </summary>
        public Stream DeleteIcon => SvgIconLoader.GetStream(CoreIcons.Delete);

        /// <summary>
        /// A picture shows itself; any other file shows the icon of its kind.
        /// </summary>
        public ImageSource Image { get; set; }
        /// <summary>
        /// Image has a plain setter that raises no PropertyChanged, so IsImage and IsAttachment are
        /// recomputed only when a binding reads them; exactly one of the two is true.
        /// </summary>
        public bool IsImage => Image != null;
        public bool IsAttachment => !IsImage;

        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading == value)
                    return;

                _isLoading = value;
                // IsIconVisible is derived from IsLoading, so it is announced as well; the icon
                // shows only while nothing is loading.
                OnPropertyChanged(nameof(IsIconVisible));
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public bool IsIconVisible => IsLoading == false;

        #endregion

        #region Commands

        public ICommand DeleteCommand { get; }
        /// <summary>
        /// Passes this row so the handler knows which attachment to remove.
        /// </summary>
        private void HandleDeleteCommand()
        {
            _actions?.DeleteAttachment(this);
        }

        public ICommand TappedCommand { get; }
        private void HandleTappedCommand()
        {
            _actions?.Tapped(this);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Maps the extension to an SVG glyph and a theme colour. All leading dots are trimmed and
        /// the rest is lowercased, so ".PDF" and "pdf" both reach the pdf case and get the Acrobat
        /// glyph with the AttachmentAcrobat colour. Each colour is read from
        /// Application.Current.Resources and cast to Color, so a missing key throws
        /// KeyNotFoundException and a value of another type throws InvalidCastException.
        /// </summary>
        private void SetGlyph(string extension)
        {
            extension = extension.TrimStart('.');

            string glyph;
            // ToLower uses the current culture. Each case group sets Color at once and leaves
            // glyph for the single Icon assignment after the switch.
            switch (extension.ToLower())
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
                    glyph = AttachmentIcons.Code;
                    Color = (Color)Application.Current.Resources["AttachmentCode"];
                    break;
                case "pdf":
                    glyph = AttachmentIcons.Acrobat;
                    Color = (Color)Application.Current.Resources["AttachmentAcrobat"];
                    break;
                case "ai":
                case "jpeg":
                case "tiff":
                case "heic":
                case "psd":
                case "bmp":
                case "jpg":
                case "png":
                case "svg":
                case "gif":
                case "tga":
                case "ico":
                case "design":
                    glyph = AttachmentIcons.Picture;
                    Color = (Color)Application.Current.Resources["AttachmentPicture"];
                    break;
                case "docx":
                case "dotx":
                case "doc":
                case "dot":
                    glyph = AttachmentIcons.Word;
                    Color = (Color)Application.Current.Resources["AttachmentWord"];
                    break;
                case "xltx":
                case "xlsx":
                case "xls":
                case "xlt":
                case "xlm":
                    glyph = AttachmentIcons.Excel;
                    Color = (Color)Application.Current.Resources["AttachmentExcel"];
                    break;
                case "pptx":
                case "potx":
                case "sldx":
                case "ppt":
                case "pps":
                case "pot":
                    glyph = AttachmentIcons.PowerPoint;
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
                    glyph = AttachmentIcons.Zip;
                    Color = (Color)Application.Current.Resources["AttachmentZip"];
                    break;
                case "log":
                case "txt":
                    glyph = AttachmentIcons.Text;
                    Color = (Color)Application.Current.Resources["AttachmentText"];
                    break;
                // Catches empty and unlisted extensions, for example "mp4", which get the default
                // glyph and colour.
                default:
                    glyph = AttachmentIcons.Default;
                    Color = (Color)Application.Current.Resources["AttachmentDefault"];
                    break;
            }

            // Icon is assigned last, once per constructor call, from whichever glyph the switch
            // chose.
            Icon = SvgIconLoader.GetStream(glyph);
        }

        #endregion
    }
}
