/*
 * Builds the view model for one attachment tile. The constructor copies the ID and file details
 * from the attachment and picks an icon and colour from the file extension. For picture types it
 * also supplies a preview made from the attachment bytes. Delete and tap are not handled here:
 * both commands pass the model itself to the IPhotoCellActions object given at construction, and
 * that object decides what they mean. This class never sets DocumentId or IsDeleteProgressVisible;
 * they are set only from outside.
 */
using System;
using System.IO;
using System.Windows.Input;
using CyveTix.App.Helpers;
using Calvetro.FieldService.Controls.Cells;
using Calvetro.FieldService.Models;
using Xamarin.Forms;
using Stream = System.IO.Stream;
using CyveTix.App.Constants;

namespace Calvetro.FieldService.Controls.CellModels
{
    /// <summary>
    /// Tile model for one attachment. SetGlyph must run before IsAttachment and ImageSource,
    /// because it is what sets IsImage.
    /// </summary>
    public class PhotoCellModel : CyveTix.App.Controls.BaseCellModel<Cells.PhotoCell>
	{
		Attachment _attachment;
		Guid? _documentId;
		bool _isDeleteProgressVisible;
		Stream _glyph;
		Stream _deleteIcon;
		Color _color;
		bool _isImage;
		bool _isAttachment;
		ImageSource _imageSource;
		/// <summary>
		/// May be null, and both handlers use null-conditional calls, so a tile with no actions
		/// silently ignores taps and delete.
		/// </summary>
		IPhotoCellActions _cellActions;
		
		public PhotoCellModel(Attachment attachment, IPhotoCellActions cellActions)
		{
			_cellActions = cellActions;
			Attachment = attachment;
			// Id is get-only and copied once, so it keeps this attachment's ID even if Attachment
			// is later replaced through its setter.
			Id = attachment.ID;
			SetGlyph(attachment.Extension);
			// Created once and reused for the tile's lifetime, unlike TapCommand.
			DeleteCommand = new Command(HandleDeleteCommand);
			AttachmentFileExtension = attachment.Extension;
			AttachmentFileName = attachment.FileName;
			// IsImage starts false and only SetGlyph's picture group sets it, so "report.pdf"
			// gives IsAttachment true and no ImageSource, while "photo.jpg" gives IsAttachment
			// false and a preview.
			IsAttachment = !IsImage;
			if (IsImage)
			{
				// The factory builds a new MemoryStream on every call, so the source can be read
				// more than once. The bytes are captured from the attachment at construction.
				ImageSource = Xamarin.Forms.ImageSource.FromStream(() =>new MemoryStream(attachment.Data));
			}
			
			// Loaded through the core-icon overload that takes no type, while the glyphs are
			// resolved against GetType().
			DeleteIcon = SvgIconLoader.GetStream(CyveTix.App.Constants.CoreIcons.Delete);
		}

		public Attachment Attachment
		{
			get { return _attachment; }
			set
			{
				if (Equals(_attachment, value))
				{
					return;
				}

				_attachment = value;
				OnPropertyChanged();
			}
		}

		public Guid Id { get; }

		public Guid? DocumentId
		{
			get { return _documentId; }
			set
			{
				// Nullable.Equals treats two nulls as equal, so assigning null to a null
				// DocumentId raises no change notification.
				if (Nullable.Equals(_documentId, value))
				{
					return;
				}

				_documentId = value;
				OnPropertyChanged();
			}
		}

		public string AttachmentFileName { get; }

		public bool IsDeleteProgressVisible
		{
			get { return _isDeleteProgressVisible; }
			set
			{
				if (_isDeleteProgressVisible == value)
				{
					return;
				}

				_isDeleteProgressVisible = value;
				OnPropertyChanged();
			}
		}

		public Stream Glyph
		{
			get { return _glyph; }
			// Glyph and Color have private setters and are assigned only in SetGlyph, so each
			// tile's look is fixed by its extension at construction.
			private set
			{
				if (Equals(_glyph, value))
				{
					return;
				}

				_glyph = value;
				OnPropertyChanged();
			}
		}

		public Stream DeleteIcon
		{
			get { return _deleteIcon; }
			private set
			{
				if (Equals(_deleteIcon, value))
				{
					return;
				}

				_deleteIcon = value;
				OnPropertyChanged();
			}
		}

		public Color Color
		{
			get { return _color; }
			private set
			{
				if (_color == value)
				{
					return;
				}

				_color = value;
				OnPropertyChanged();
			}
		}

		public string AttachmentFileExtension { get; }

		public bool IsImage
		{
			get { return _isImage; }
			// The setter is public, but changing IsImage after construction does not update
			// IsAttachment or ImageSource, which were derived from it once.
			set
			{
				if (_isImage == value)
				{
					return;
				}

				_isImage = value;
				OnPropertyChanged();
			}
		}

		public bool IsAttachment
		{
			get { return _isAttachment; }
			set
			{
				if (_isAttachment == value)
				{
					return;
				}

				_isAttachment = value;
				OnPropertyChanged();
			}
		}

		public ImageSource ImageSource
		{
			get { return _imageSource; }
			set
			{
				if (Equals(_imageSource, value))
				{
					return;
				}

				_imageSource = value;
				OnPropertyChanged();
			}
		}


		public ICommand DeleteCommand { get; }

		void HandleDeleteCommand()
		{
			// Passes the whole model rather than the attachment, so the handler receives all of
			// the tile's state, including Id and DocumentId.
			_cellActions?.DeleteAttachment(this);
		}

		/// <summary>
		/// Each read of TapCommand returns a new Command instance.
		/// </summary>
		public ICommand TapCommand
		{
			get { return new Command(HandleTapCommand); }
		}

		void HandleTapCommand()
		{
			_cellActions?.CellTapped(this);
		}

		/// <summary>
		/// The extension is compared case-sensitively after the leading dots are removed, so "PDF"
		/// falls through to the default glyph. A null extension throws here.
		/// </summary>
		void SetGlyph(string extension)
		{
			// TrimStart removes every leading dot, so ".png", "..png" and "png" all match the same
			// case.
			extension = extension.TrimStart('.');
			switch (extension)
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
					// Source files use the default glyph but their own AttachmentCode colour.
					Glyph = SvgIconLoader.GetStream(GetType(), AttachmentIcons.Default);
					// Colours are looked up by key in the application resources, so each key used
					// in this switch must exist there for the constructor to complete.
					Color = (Color)Xamarin.Forms.Application.Current.Resources["AttachmentCode"];
					break;
				case "pdf":
					Glyph = SvgIconLoader.GetStream(GetType(), AttachmentIcons.Acrobat);
					Color = (Color)Xamarin.Forms.Application.Current.Resources["AttachmentAcrobat"];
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
					Glyph = SvgIconLoader.GetStream(GetType(), AttachmentIcons.Picture);
					Color = (Color)Xamarin.Forms.Application.Current.Resources["AttachmentPicture"];
					// Only this group marks the tile as an image, which makes the constructor load
					// a preview from the attachment data.
					this.IsImage = true;
					break;
				case "docx":
				case "dotx":
				case "doc":
				case "dot":
					Glyph = SvgIconLoader.GetStream(GetType(), AttachmentIcons.Word);
					Color = (Color)Xamarin.Forms.Application.Current.Resources["AttachmentWord"];
					break;
				case "xltx":
				case "xlsx":
				case "xls":
				case "xlt":
				case "xlm":
					Glyph = SvgIconLoader.GetStream(GetType(), AttachmentIcons.Excel);
					Color = (Color)Xamarin.Forms.Application.Current.Resources["AttachmentExcel"];
					break;
				case "pptx":
				case "potx":
				case "sldx":
				case "ppt":
				case "pps":
				case "pot":
					Glyph = SvgIconLoader.GetStream(GetType(), AttachmentIcons.PowerPoint);
					Color = (Color)Xamarin.Forms.Application.Current.Resources["AttachmentPowerPoint"];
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
					Glyph = SvgIconLoader.GetStream(GetType(), AttachmentIcons.Zip);
					Color = (Color)Xamarin.Forms.Application.Current.Resources["AttachmentZip"];
					break;
				case "log":
				case "txt":
					Glyph = SvgIconLoader.GetStream(GetType(), AttachmentIcons.Text);
					Color = (Color)Xamarin.Forms.Application.Current.Resources["AttachmentText"];
					break;
				// Covers unknown extensions and anything empty after trimming. For example, "." or
				// "" gets the default glyph and AttachmentDefault colour, and the tile is treated
				// as a non-image attachment.
				default:
					Glyph = SvgIconLoader.GetStream(GetType(), AttachmentIcons.Default);
					Color = (Color)Xamarin.Forms.Application.Current.Resources["AttachmentDefault"];
					break;
			}
		}

	}
}
