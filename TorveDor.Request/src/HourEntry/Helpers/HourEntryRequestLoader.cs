/*
 * Chooses which view model type opens a request, adding two hour entry cases before falling back
 * to the base loader. Both cases compare the request type with the integer in the
 * HourPlanningRequestType setting, so one setting governs both hour entry cards and capacity
 * cards.
 */
using System;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Models;
using CyveTix.App.ViewModels;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using CyveTix.Synergy.Interfaces;
using TorveDor.Request.Helpers;
using TorveDor.Request.HourEntry.ViewModels;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using TorveDor.Request.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace TorveDor.Request.HourEntry.Helpers
{
    public class HourEntryRequestLoader : BaseRequestLoader
    {
        private readonly IApplicationInfo applicationInfo;

        public HourEntryRequestLoader(IRequestRepository requestRepository, IApplicationInfo applicationInfo) : base(requestRepository)
        {
            this.applicationInfo = applicationInfo;
        }

        protected override System.Type DetermineViewModel(TorveDor.Request.Models.Request request, bool forEditMode, string identifier)
        {
            if (identifier.Equals(RequestIdentifier.HourEntry))
            {
                // Stays -1 when the setting is null or empty; then only a request of type -1 would
                // match, so every other request falls through to the base. A non-numeric value
                // makes int.Parse throw FormatException.
                int HourEntryType = -1;
                if (applicationInfo.SynergySettings[HourEntryConstants.HourPlanningRequestType].Value != null
                        && !string.IsNullOrEmpty(applicationInfo.SynergySettings[HourEntryConstants.HourPlanningRequestType].Value.ToString()))
                {
                    HourEntryType = int.Parse(applicationInfo.SynergySettings[HourEntryConstants.HourPlanningRequestType].Value.ToString());
                }
                if (request.RequestType == HourEntryType)
                {
                    // Example: setting "12" and request type 12: a new request or edit mode gives
                    // the editable project hour card; otherwise the card interface comes from the
                    // entity registered under HourEntry, which may be null and is returned as is
                    // rather than passed to the base.
                    if (request.IsNew || forEditMode)
                    {
                        return typeof(IProjectHourEditCardViewModel);
                    }
                    else
                    {
                        return IoC.Container.Resolve<ICalvetroEntity>(RequestIdentifier.HourEntry)?.CardConfiguration?.Interface;

                    }
                }
            }
            else if(identifier.Equals(RequestIdentifier.AddCapacity))
            {
                // Reads the same HourPlanningRequestType setting as the branch above, so a request
                // reaches IAddCapacityViewModel only when its type equals that value.
                int CapacityPlanningType = -1;
                if (applicationInfo.SynergySettings[HourEntryConstants.HourPlanningRequestType].Value != null
                        && !string.IsNullOrEmpty(applicationInfo.SynergySettings[HourEntryConstants.HourPlanningRequestType].Value.ToString()))
                {
                    CapacityPlanningType = int.Parse(applicationInfo.SynergySettings[HourEntryConstants.HourPlanningRequestType].Value.ToString());
                }
                if (request.RequestType == CapacityPlanningType)
                {
                    return typeof(IAddCapacityViewModel);
                }
            }
            return base.DetermineViewModel(request, forEditMode, identifier);
        }
    }
}
