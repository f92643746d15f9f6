using System;
using System.Windows.Input;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Request.HourEntry.Controls.CellViews;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace TorveDor.Request.HourEntry.Controls.CellModels
{
    /// <summary>
    /// The row of a day without planned hours; tapping it plans hours on that day.
    /// </summary>
    public class NothingPlannedCellModel : BaseCellModel<NothingPlannedCell>
    {
        public NothingPlannedCellModel(DateTime date)
        {
            Date = date;
            TapCommand = new Command(() => CellTapped?.Invoke(this, this));
        }

        public event EventHandler<BaseCellModel> CellTapped;

        public DateTime Date { get; }
        public ICommand TapCommand { get; }
        public string NothingPlannedLabel => Translator.Translate("41855", "Nothing planned");
    }
}
