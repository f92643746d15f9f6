/*
 * Presents one hour entry list item in a list cell and forwards the user's taps as events. The two
 * realize commands raise their events only while CanRealize holds, so a busy, realized or rejected
 * entry ignores them. StartBusyStatus sets the busy flag. FinishBusyStatus clears it and marks the
 * item realized, while CancelBusyStatus clears it and leaves the status alone. Each one raises
 * change notifications for every property that depends on the flag or the status.
 */
using System;
using System.IO;
using System.Windows.Input;
using CyveTix.App.Constants;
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
    /// A planned project hour entry in the week and overdue lists. An entry that is not realized
    /// yet (status 0) can be realized as planned with the check, or with another duration from
    /// the hours circle; while that runs the cell shows a spinner.
    /// </summary>
    public class WeekListCellModel : BaseCellModel<WeekListCell>
    {
        private bool _isBusy;

        public WeekListCellModel(HourEntryListItem item)
        {
            Item = item;
            // Formatted once here; a later change to the item's duration is not shown unless
            // Duration is set again.
            Duration = PSAHelpers.DurationStringFromQuantity(item.Duration);
            TapCommand = new Command(() => CellTapped?.Invoke(this, this));
            RealizeCommand = new Command(() =>
            {
                // The check runs at execution time, not through CanExecute, so the buttons stay
                // enabled but do nothing while blocked.
                if (CanRealize)
                {
                    RealizeEvent?.Invoke(this, Item);
                }
            });
            RealizeNewDurationCommand = new Command(() =>
            {
                if (CanRealize)
                {
                    RealizeNewDurationEvent?.Invoke(this, Item);
                }
            });
        }

        public event EventHandler<BaseCellModel> CellTapped;
        public event EventHandler<HourEntryListItem> RealizeEvent;
        public event EventHandler<HourEntryListItem> RealizeNewDurationEvent;

        public HourEntryListItem Item { get; }
        public ICommand TapCommand { get; }
        public ICommand RealizeCommand { get; }
        public ICommand RealizeNewDurationCommand { get; }

        public string Duration { get; set; }
        public string DurationCaption => Translator.TranslateToDo("hours");
        public string Title => Item.Description;
        public string SubTitle => Item.AccountName;
        public string ProjectTitle => Item.ProjectName;
        public string EntryDate => DateHelper.DateOnlyFromDate(Item.StartDate);
        public string FromTo => $"{DateHelper.TimeOnlyFromDate(Item.StartDate)} - {DateHelper.TimeOnlyFromDate(Item.EndDate)}";
        /// <summary>
        /// As the properties below read them, status 0 may be realized, 1 is realized and 2 is
        /// rejected.
        /// </summary>
        public bool RejectedIsVisible => Item.Status == 2;
        public string RejectedLabel => Translator.Translate("5207", "Rejected");

        public bool IsRealized => Item.Status == 1;
        public bool CanRealize => !_isBusy && Item.Status == 0;
        public bool SpinnerIsVisible => _isBusy;
        /// <summary>
        /// The check is hidden for rejected entries and while busy, when SpinnerIsVisible is true
        /// instead.
        /// </summary>
        public bool RealizeIsVisible => !_isBusy && !RejectedIsVisible;
        public Stream RealizeIcon => SvgIconLoader.GetStream(CoreIcons.OK);
        public Color RealizeIconColor => IsRealized ? Color.FromHex("#4CAF50") : Color.FromHex("#9E9E9E");
        public Color RealizeBorderColor => RealizeIconColor;

        public void StartBusyStatus()
        {
            SetBusy(true);
        }

        /// <summary>
        /// The entry is realized: the check turns green and the cell can no longer be realized.
        /// </summary>
        public void FinishBusyStatus()
        {
            // The status is set before the notifications, so IsRealized and the colors refresh to
            // green with them.
            Item.Status = 1;
            SetBusy(false);
        }

        public void CancelBusyStatus()
        {
            SetBusy(false);
        }

        private void SetBusy(bool busy)
        {
            _isBusy = busy;
            // IsRealized and the colors are included because FinishBusyStatus changes the status
            // at the same time.
            foreach (var name in new[] { nameof(SpinnerIsVisible), nameof(RealizeIsVisible), nameof(CanRealize), nameof(IsRealized), nameof(RealizeIconColor), nameof(RealizeBorderColor) })
            {
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
    }
}
