/*
 * Wraps a non-project hour entry list item for its cell. It chooses the icon by comparing the
 * item's request type with the vacation and sick request types from the Synergy settings. A tap
 * raises CellTapped with the cell model as both sender and argument.
 */
using System;
using System.IO;
using System.Windows.Input;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.Synergy.Interfaces;
using TorveDor.Request.HourEntry.Controls.CellViews;
using TorveDor.Request.HourEntry.Helpers;
using TorveDor.Request.HourEntry.Models;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace TorveDor.Request.HourEntry.Controls.CellModels
{
    /// <summary>
    /// Hours outside projects (time off, sick leave, other requests) in the week list, shown
    /// with the icon of their kind.
    /// </summary>
    public class NonProjectCellModel : BaseCellModel<NonProjectCell>
    {
        public NonProjectCellModel(HourEntryListItem item, IApplicationInfo applicationInfo)
        {
            Item = item;
            var icon = HourEntryIcons.Request;
            // The vacation setting is checked first, so if both settings hold the same number the
            // time-off icon is used. Other types keep the request icon.
            if (item.RequestType == SettingAsInt(applicationInfo, "VacationRequestType"))
            {
                icon = HourEntryIcons.TimeOff;
            }
            else if (item.RequestType == SettingAsInt(applicationInfo, "SickRequestType"))
            {
                icon = HourEntryIcons.SickLeave;
            }
            Icon = SvgIconLoader.GetStream(typeof(HourEntryIcons), icon);
            TapCommand = new Command(() => CellTapped?.Invoke(this, this));
        }

        public event EventHandler<BaseCellModel> CellTapped;

        public HourEntryListItem Item { get; }
        public ICommand TapCommand { get; }
        public Stream Icon { get; }
        /// <summary>
        /// A blank or whitespace description falls back to the request type description, which is
        /// then also the subtitle.
        /// </summary>
        public string Title => string.IsNullOrWhiteSpace(Item.Description) ? Item.RequestTypeDescription : Item.Description;
        public string SubTitle => Item.RequestTypeDescription;
        public string FromTo => $"{DateHelper.TimeOnlyFromDate(Item.StartDate)} - {DateHelper.TimeOnlyFromDate(Item.EndDate)}";
        public string Duration => PSAHelpers.DurationStringFromQuantity(Item.Duration);

        private static int? SettingAsInt(IApplicationInfo applicationInfo, string name)
        {
            // Missing application info, a missing setting or a non-numeric value gives null.
            var value = applicationInfo?.SynergySettings?[name]?.Value?.ToString();
            return int.TryParse(value, out var result) ? result : (int?)null;
        }
    }
}
