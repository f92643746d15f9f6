using System;
using System.Windows.Input;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Request.HourEntry.Controls.CellViews;
using TorveDor.Request.HourEntry.Helpers;
using TorveDor.Request.HourEntry.Models;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace TorveDor.Request.HourEntry.Controls.CellModels
{
    /// <summary>
    /// A capacity planning line: its project and period, and the realized part of the planned
    /// hours in the circle. A tappable cell lets the user plan hours on it.
    /// </summary>
    public class CapacityPlanningCellModel : BaseCellModel<CapacityPlanningCell>
    {
        public CapacityPlanningCellModel(CapacityPlanningListItem item, bool isTappable)
        {
            Item = item;
            IsTappable = isTappable;
            TapCommand = new Command(() =>
            {
                if (IsTappable)
                {
                    CellTapped?.Invoke(this, this);
                }
            });
        }

        public event EventHandler<CapacityPlanningCellModel> CellTapped;

        public CapacityPlanningListItem Item { get; }
        public bool IsTappable { get; }
        public ICommand TapCommand { get; }

        public string Title => Item.Description;
        public string SubTitle => Item.AccountName;
        public string ProjectTitle => Item.ProjectName;
        public string FromTo => $"{DateHelper.DateOnlyFromDate(Item.StartDate)} - {DateHelper.DateOnlyFromDate(Item.EndDate)}";
        public string Duration => PSAHelpers.DurationStringFromQuantity(Item.RemainingHours);
        public string DurationCaption => Translator.TranslateToDo("remaining");
        public string Planned => $"{Translator.Translate("40943", "Planned hours")}: {PSAHelpers.DurationStringFromQuantity(Item.PlannedHours)}";
        public string Realized => $"{Translator.Translate("10813", "Completed")}: {PSAHelpers.DurationStringFromQuantity(Item.RealizedHours)}";

        /// <summary>
        /// The realized share of the planned hours, 0 to 100.
        /// </summary>
        public double Percentage => Item.PlannedHours <= 0 ? 0 : Math.Min(100, Item.RealizedHours * 100 / Item.PlannedHours);
    }
}
