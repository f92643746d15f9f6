/*
 * Picks a cell template for each RequestAppointment: all-day items get AllDayCell and the rest get
 * AppointmentCell. Either template can be set from outside. When one is left null, it is created
 * on first use and stored back in its property, so later calls reuse the same instance. Any item
 * that is not a RequestAppointment gets null.
 */
using TorveDor.Request.Controls.Cells;
using TorveDor.Request.Helpers;
using TorveDor.Request.ViewModels;
using Xamarin.Forms;

namespace TorveDor.Request.Controls
{
    public class AppointmentDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AllDayTemplate { get; set; }
        public DataTemplate AppointmentTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is RequestAppointment app)
            {
                if (app.IsAllDay)
                {
                    if (AllDayTemplate == null)
                    {
                        AllDayTemplate = new DataTemplate(typeof(AllDayCell));
                    }

                    return AllDayTemplate;
                }
                else
                {
                    if (AppointmentTemplate == null)
                    {
                        AppointmentTemplate = new DataTemplate(typeof(AppointmentCell));
                    }

                    return AppointmentTemplate;
                }
            }

            return null;
        }
    }
}
