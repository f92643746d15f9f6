using System;
using System.Windows.Input;
using CyveTix.App.Controls;
using TorveDor.Request.Controls.Cells.CellViews;
using TorveDor.Request.Models;
using Xamarin.Forms;

namespace TorveDor.Request.Controls.Cells.CellModels
{
    /// <summary>
    /// A request type that can be chosen from a list; the number shown is the type's id. A cell
    /// without a type stands for a choice that is not a request type, named by its Description.
    /// </summary>
    public class RequestTypeCellModel : BaseCellModel<RequestTypeCell>
    {
        public RequestTypeCellModel(RequestType item, Action<RequestTypeCellModel> tapped = null)
        {
            Item = item;
            Description = item?.RequestTypeDescription;
            RequestType = item?.ID.ToString() ?? string.Empty;
            TapCommand = new Command(() => tapped?.Invoke(this));
        }

        public RequestType Item { get; }
        public string Description { get; set; }
        public string RequestType { get; }
        public ICommand TapCommand { get; }
    }
}
