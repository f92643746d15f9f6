/*
 * Appointment model for a Telerik appointment view, carrying the IAppointment schedule data plus
 * display settings for its template. The weaving attribute makes property setters raise change
 * notifications so bound views refresh. The icon properties call the SVG loader on every read.
 */
using CyveTix.App.Helpers;
using TorveDor.Request.Constants;
using PropertyChanged;
using System;
using System.IO;
using Telerik.XamarinForms.Common.AppointmentView;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using CoreIcons = CyveTix.App.Constants.CoreIcons;

namespace TorveDor.Request.ViewModels
{
    [AddINotifyPropertyChangedInterface]
    public class RequestAppointment : IAppointment
    {
        public string Id { get; set; }
        public bool IsAccountVisible { get; set; }
        public string AccountName { get; set; }
        public bool IsPrivate { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public string Title { get; set; }

        public Color Color { get; set; }

        public bool IsAllDay { get; set; }

        public string Detail { get; set; }

        public bool IsBusy { get; set; }

        public string Duration { get; set; }

        public double LabelFontSize { get; set; } = 12;

        /// <summary>
        /// The integer converts implicitly to a Thickness of 10 on all four sides.
        /// </summary>
        public Thickness Margin { get; set; } = 10;

        /// <summary>
        /// Passes this instance's runtime type with the key, whereas LockIcon passes only its key.
        /// </summary>
        public Stream AccountIcon => SvgIconLoader.GetStream(GetType(), RequestIcons.Account);

        public Stream LockIcon => SvgIconLoader.GetStream(CoreIcons.Lock);

        public bool OneLine { get; set; }

        public bool MoreLines { get; set; }
    }
}
