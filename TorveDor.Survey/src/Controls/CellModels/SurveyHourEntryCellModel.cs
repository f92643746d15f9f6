using TorveDor.Request.HourEntry.Controls.CellModels;
using TorveDor.Request.HourEntry.Models;
using TorveDor.Survey.Controls.CellViews;

namespace TorveDor.Survey.Controls.CellModels
{
    /// <summary>
    /// An hour entry on a survey's request: the hour entry week-list row, shown in the survey's own cell.
    /// </summary>
    public class SurveyHourEntryCellModel : WeekListCellModel
    {
        public SurveyHourEntryCellModel(HourEntryListItem item) : base(item)
        {
            CellType = typeof(SurveyHourEntryCell);
        }
    }
}
