using System;
using CyveTix.App.Controls;
using TorveDor.Request.HourEntry.Controls.CellViews;
using TorveDor.Request.HourEntry.DataModels;

namespace TorveDor.Request.HourEntry.Controls.CellModels
{
    /// <summary>
    /// A public holiday on a day of the week list.
    /// </summary>
    public class PublicHolidayCellViewModel : BaseCellModel<PublicHolidayCell>
    {
        public PublicHolidayCellViewModel(PublicHolidayData holiday)
        {
            Date = holiday.Date;
            Description = holiday.Description;
        }

        public DateTime Date { get; }
        public string Description { get; }
    }
}
