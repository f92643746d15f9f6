/*
 * Turns a ReportItem into the data a ReportCell shows: the item's name becomes Description, and
 * its Url is kept as URL.
 */
namespace TorveDor.Report.Cells.CellModels
{
    using CyveTix.App.Controls;
    using CyveTix.App.Helpers;
    using TorveDor.Report.Cells.CellViews;
    using TorveDor.Report.Constants;
    using TorveDor.Report.Models;
    using System.IO;

    public class ReportCellModel : BaseCellModel<ReportCell>
    {
        public string Description { get; }
        public string URL { get; }
        /// <summary>
        /// Each read calls SvgIconLoader again, using this type and the report icon constant, so
        /// each access can return a new stream.
        /// </summary>
        public Stream ReportsIcon => SvgIconLoader.GetStream(GetType(), ReportIcons.Report);

        public ReportCellModel(ReportItem item)
        {
            Description = item.Name;
            URL = item.Url;
        }
    }
}
