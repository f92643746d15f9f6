/*
 * Wraps one request list item for a list cell and keeps its read flag in step between the cell and
 * the item. The owning list supplies the tap and more-options actions at construction, and neither
 * can be changed afterwards. Changing IsRead writes to the item and raises the two styling
 * properties that depend on it.
 */
using System;
using System.IO;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Request.Controls.Cells.CellViews;
using TorveDor.Request.Models;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace TorveDor.Request.Controls.Cells.CellModels
{
    /// <summary>
    /// A request in a list. Unread requests show their description in bold; the more button,
    /// shown only when a handler is given, offers to remove the request from the workflow.
    /// </summary>
    public class RequestListCellModel : BaseCellModel<RequestListCell>
    {
        private bool _isRead;

        public RequestListCellModel(RequestListItem item, Action<RequestListCellModel> tapAction = null, Action<RequestListCellModel> moreAction = null)
        {
            Item = item;
            // Goes through the setter, which writes the same value back to the item and raises
            // notices before any binding exists.
            IsRead = item.IsRead;
            TappedCommand = new Command(() =>
            {
                // IsDoingAction comes from the base cell model. While it is true, taps are
                // dropped, and the more button has no such check.
                if (!IsDoingAction)
                {
                    tapAction?.Invoke(this);
                }
            });
            MoreOptionsVisible = moreAction != null;
            MoreTappedCommand = new Command(() => moreAction?.Invoke(this));
        }

        public RequestListItem Item { get; }
        public Guid RequestId => Item.RequestId;
        public string Description => Item.Description;
        public string Type => Item.RequestType;
        public string RequestStatus => Item.Status;
        public string AccountName => Item.AccountName;
        public bool ShowAccount => !string.IsNullOrWhiteSpace(Item.AccountName);
        /// <summary>
        /// A null sort date shows as empty text. Otherwise the short date pattern of the current
        /// culture is used.
        /// </summary>
        public string SortDate => Item.SortDate?.ToString("d") ?? string.Empty;
        public ImageSource Image { get; set; }
        public bool MoreOptionsVisible { get; }
        public Stream MoreIcon => SvgIconLoader.GetStream(CoreIcons.VerticalDots);
        public ICommand TappedCommand { get; }
        public ICommand MoreTappedCommand { get; }

        public bool IsRead
        {
            get => _isRead;
            set
            {
                _isRead = value;
                // Written through so the item itself carries the new read state for any other code
                // that holds it.
                Item.IsRead = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(IsRead)));
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(DescAttribute)));
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(DescColor)));
            }
        }

        public FontAttributes DescAttribute => IsRead ? FontAttributes.None : FontAttributes.Bold;

        /// <summary>
        /// Unread descriptions are drawn in black, and read ones fall back to the default text
        /// color.
        /// </summary>
        public Color DescColor => IsRead ? Color.Default : Color.Black;
    }
}
