using System;
using System.Windows.Input;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Request.HourEntry.Controls.Views;
using TorveDor.Request.HourEntry.Helpers;
using TorveDor.Request.HourEntry.Models;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace TorveDor.Request.HourEntry.Controls.ViewModels
{
    /// <summary>
    /// The title of an hour entry card: the hours in a circle (realized hours once there are
    /// some, else the planned ones), the description and request type, and the planned hours
    /// beside realized ones. Tapping the hours asks for the realized duration when the entry may
    /// still be realized.
    /// </summary>
    public class HourEntryTitlebarViewModel : BaseUserControl<HourEntryTitlebarView>
    {
        private bool _canRealize;

        public HourEntryTitlebarViewModel()
        {
            DurationCommand = new Command(() =>
            {
                if (_canRealize)
                {
                    DurationTapped?.Invoke(this, EventArgs.Empty);
                }
            });
        }

        public event EventHandler DurationTapped;

        public ICommand DurationCommand { get; }
        public string Duration { get; set; }
        public string DurationUnit => Translator.TranslateToDo("hours");
        public string Title { get; set; }
        public bool HasTitle => !string.IsNullOrWhiteSpace(Title);
        public string RequestType { get; set; }
        public string Planned { get; set; }
        public bool IsPlannedVisible { get; set; }

        public void Refresh(TorveDor.Request.Models.Request request, bool allowToRealizeOrEdit, DurationData durationData)
        {
            if (request == null)
            {
                return;
            }

            var planned = durationData?.DurationPlanned?.Value;
            var realized = durationData?.DurationRealized?.Value;

            Title = request.Description?.Value;
            RequestType = request.RequestTypeDescription;
            Duration = PSAHelpers.DurationStringFromQuantity(realized ?? planned);
            IsPlannedVisible = realized.HasValue && planned.HasValue;
            Planned = IsPlannedVisible ? $"{Translator.Translate("40943", "Planned hours")}: {PSAHelpers.DurationStringFromQuantity(planned)}" : string.Empty;
            _canRealize = allowToRealizeOrEdit && PSAHelpers.CanSubmit(request);
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(HasTitle)));
        }
    }
}
