/*
 * Navigation parameter that adds a capacity planning item to the base request parameter for
 * AddCapacityViewModel to read; both constructors only pass their arguments to the base.
 */
using System;
using TorveDor.Request.HourEntry.Models;
using TorveDor.Request.Models;
using TorveDor.Request.ViewModels;

namespace TorveDor.Request.HourEntry.ViewModels
{
    public class PSARequestNavigationParameter : RequestNavigationParameter
    {
        public CapacityPlanningListItem CapacityItem { get; set; }

        public PSARequestNavigationParameter(Guid requestId, CardMode mode, TorveDor.Request.Models.Action nextAction) : base(requestId,
            mode, nextAction)
        {
        }

        public PSARequestNavigationParameter(Guid requestId, CardMode mode) : base(requestId, mode)
        {
        }
    }
}
