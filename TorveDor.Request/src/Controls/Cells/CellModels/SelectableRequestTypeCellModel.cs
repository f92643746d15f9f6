/*
 * Wraps one request type as a checkable row in a filter list. A tap only calls CellTapped, which
 * the list sets after construction. The row never toggles IsChecked itself, so the list owns the
 * checked state and must set it.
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
    /// A request type that can be checked in a filter; the list decides what a tap does.
    /// </summary>
    public class SelectableRequestTypeCellModel : BaseCellModel<SelectableRequestTypeCell>
    {
        private bool _isChecked;

        public SelectableRequestTypeCellModel(RequestType item)
        {
            Item = item;
            Description = item.RequestTypeDescription;
            RequestType = item.ID.ToString();
            // CellTapped is read at tap time, so it can be assigned after construction. A tap
            // before it is set is ignored.
            TapCommand = new Command(() => CellTapped?.Invoke(this));
        }

        public Action<SelectableRequestTypeCellModel> CellTapped { get; set; }

        public RequestType Item { get; }
        public string Description { get; }
        public string RequestType { get; }
        public ICommand TapCommand { get; }
        public Stream CheckIcon => SvgIconLoader.GetStream(CoreIcons.OK);

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // The change is raised on every set, even when the value is the same.
                _isChecked = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(IsChecked)));
            }
        }
    }
}
