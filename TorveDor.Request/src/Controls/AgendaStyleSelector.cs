/*
 * Chooses text and appointment styles for a Telerik agenda view. The constructor builds five
 * styles once from colors in the application resource dictionary. Each Select override hands back
 * one of those shared instances, so every agenda item reuses them. Day headers are the only items
 * judged one by one: the day that matches the captured date gets the accent style.
 */
using Telerik.XamarinForms.Input;
using Xamarin.Forms;

namespace TorveDor.Request.Controls
{
    public class AgendaStyleSelector : AgendaItemStyleSelector
    {
        /// <summary>
        /// Set once in the constructor, so the highlighted day stays the one that was current when
        /// the selector was built.
        /// </summary>
        private System.DateTime _now;

        private readonly AgendaTextItemStyle _mainTextStyle;
        private readonly AgendaTextItemStyle _subTextStyle;
        private readonly AgendaTextItemStyle _dayTextStyle;
        private readonly AgendaTextItemStyle _todayTextStyle;
        private readonly AgendaAppointmentItemStyle _appointmentStyle;

        /// <summary>
        /// On iOS the platform check skips every assignment, so all five fields stay null and each
        /// Select method returns null.
        /// </summary>
        public AgendaStyleSelector()
        {
            _now = System.DateTime.Now;

            // The comparison is calvetro and case-sensitive against "iOS".
            if (!Device.RuntimePlatform.Equals("iOS"))
            {
                // Each Color cast needs its resource key to be present and to hold a Color value.
                _mainTextStyle = new AgendaTextItemStyle
                {
                    TextColor = (Color)Application.Current.Resources["NeutralSuperDark"]
                };

                _subTextStyle = new AgendaTextItemStyle
                {
                    TextColor = (Color)Application.Current.Resources["NeutralMedium"]
                };

                _dayTextStyle = new AgendaTextItemStyle
                {
                    TextColor = (Color)Application.Current.Resources["NeutralSuperDark"],
                    FontAttributes = FontAttributes.Bold
                };

                _todayTextStyle = new AgendaTextItemStyle
                {
                    TextColor = (Color)Application.Current.Resources["SecundaryAccentColor"],
                    FontAttributes = FontAttributes.Bold
                };

                _appointmentStyle = new AgendaAppointmentItemStyle
                {
                    TitleTextColor = (Color)Application.Current.Resources["NeutralSuperDark"],
                    TitleFontAttributes = FontAttributes.Bold,
                    DaysDurationTextColor = (Color)Application.Current.Resources["NeutralSuperDark"],
                    TimeDurationTextColor = (Color)Application.Current.Resources["NeutralSuperDark"]
                };
            }
        }

        public override AgendaTextItemStyle SelectMonthItemStyle(AgendaMonthItem item)
        {
            return _mainTextStyle;
        }
        public override AgendaTextItemStyle SelectWeekItemStyle(AgendaWeekItem item)
        {
            return _subTextStyle;
        }
        public override AgendaTextItemStyle SelectDayItemStyle(AgendaDayItem item)
        {
            // Only the date parts are compared, so an item at 23:59 on the captured day still
            // matches; any other day gets the plain bold style.
            if (_now.Date == item.Date.Date)
                return _todayTextStyle;

            return _dayTextStyle;
        }
        public override AgendaAppointmentItemStyle SelectAppointmentItemStyle(AgendaAppointmentItem item)
        {
            return _appointmentStyle;
        }
    }
}
