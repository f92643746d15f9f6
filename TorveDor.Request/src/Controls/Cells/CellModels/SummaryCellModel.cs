using System.Windows.Input;
using CyveTix.App.Controls;
using TorveDor.Request.Controls.Cells.CellViews;
using TorveDor.Request.Models;

namespace TorveDor.Request.Controls.Cells.CellModels
{
    /// <summary>
    /// One request type in a summary, with the number of requests of that type.
    /// </summary>
    public class SummaryCellModel : BaseCellModel<SummaryCell>
    {
        public SummaryCellModel(RequestType requestType)
        {
            RequestType = requestType.ID;
            Description = requestType.RequestTypeDescription;
            Count = requestType.CountPerType;
        }

        public int RequestType { get; }
        public string Description { get; }
        public int Count { get; }

        /// <summary>
        /// Set by the list that shows the cell.
        /// </summary>
        public ICommand TapCommand { get; set; }
    }
}
