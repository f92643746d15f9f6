using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace TorveDor.Request.HourEntry.Controls.ViewModels
{
    /// <summary>
    /// Asks for a duration in hours and minutes, starting from the duration it is opened with;
    /// Done hands the duration in hours to DoneTapped and leaves closing to the caller.
    /// </summary>
    public class DurationPickerViewModel : BasePopupViewModel, IDurationPickerViewModel
    {
        public DurationPickerViewModel()
        {
            AnalyticsScreenName = "DurationPicker";
            SetTitle(Translator.TranslateToDo("Duration"));
            HoursList = Enumerable.Range(0, 25).ToList();
            MinutesList = Enumerable.Range(0, 12).Select(i => i * 5).ToList();
            DoneCommand = new Command(() => DoneTapped?.Invoke(this, Hours + Minutes / 60.0));
        }

        public event EventHandler<double> DoneTapped;

        /// <summary>
        /// Set when the picker serves an entry that is still being created.
        /// </summary>
        public bool IsFromNewMode { get; set; }

        public double? Parameter
        {
            get => Hours + Minutes / 60.0;
            set
            {
                var duration = Math.Max(0, value ?? 0);
                Hours = Math.Min(24, (int)Math.Truncate(duration));
                var minutes = (int)Math.Round((duration - Math.Truncate(duration)) * 60 / 5) * 5;
                Minutes = minutes >= 60 ? 55 : minutes;
            }
        }

        public List<int> HoursList { get; }
        public List<int> MinutesList { get; }
        public int Hours { get; set; }
        public int Minutes { get; set; }
        public string HoursLabel => Translator.TranslateToDo("Hours");
        public string MinutesLabel => Translator.TranslateToDo("Minutes");
        public string DoneLabel => Translator.Translate("31381", "Done");
        public ICommand DoneCommand { get; }
    }
}
