/*
 * Gives read-write access to the capacity planning item of an add-capacity view model.
 */
using TorveDor.Request.HourEntry.Models;

namespace TorveDor.Request.HourEntry.ViewModels
{
    public interface IAddCapacityViewModel
    {
        CapacityPlanningListItem PlanningData { get; set; }
    }
}
