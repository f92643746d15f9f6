/*
 * Holds the display state for one attachment row: the file name, an icon stream from
 * SvgIconLoader, the icon color and a loading flag. Each setter notifies through
 * SetAndRaisePropertyChanged so a bound cell can refresh. The constructor copies these values from
 * the given item and then stores the item itself in Item.
 */
using System;
using System.IO;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Document.Controls.CellViews;
using TorveDor.Document.Models;
using Xamarin.Forms;

namespace TorveDor.Document.Controls.CellModels
{
    public class AttachmentListCellModel : BaseCellModel<AttachmentListCell>
    {
        private AttachmentListItem _item;
        private string _attachmentFileName;
        private Stream _attachmentIcon;
        private Color _attachmentIconColor;
        private bool _isLoading;

        /// <summary>
        /// attachmentListItem must not be null, because its members are read before anything else
        /// happens.
        /// </summary>
        public AttachmentListCellModel(AttachmentListItem attachmentListItem)
        {
            AttachmentFileName = attachmentListItem.AttachmentFileName;
            AttachmentIcon = SvgIconLoader.GetStream(attachmentListItem.IconName);
            AttachmentIconColor = attachmentListItem.Color;
            Item = attachmentListItem;
        }

        public AttachmentListItem Item
        {
            get => _item;
            set => SetAndRaisePropertyChanged(ref _item, value);
        }

        public string AttachmentFileName
        {
            get => _attachmentFileName;
            set => SetAndRaisePropertyChanged(ref _attachmentFileName, value, StringComparison.Ordinal);
        }

        public Stream AttachmentIcon
        {
            get => _attachmentIcon;
            set => SetAndRaisePropertyChanged(ref _attachmentIcon, value);
        }

        public Color AttachmentIconColor
        {
            get => _attachmentIconColor;
            set => SetAndRaisePropertyChanged(ref _attachmentIconColor, value);
        }

        public bool IsLoading
        {
            get => _isLoading;
            // This setter is written by hand because IsIconVisible is derived from this flag.
            // Repeating the current value returns early and raises nothing; otherwise
            // notifications go out for both names, so views bound to either one refresh.
            set
            {
                if (_isLoading == value)
                {
                    return;
                }

                _isLoading = value;
                RaisePropertyChanged(nameof(IsIconVisible));
                RaisePropertyChanged(nameof(IsLoading));
            }
        }

        /// <summary>
        /// Has no backing field and is announced only from IsLoading's setter, so it is true
        /// exactly while IsLoading is false.
        /// </summary>
        public bool IsIconVisible => !IsLoading;
    }
}
