/*
 * Picks the view model type to open for a request: vacation and sick requests get absence-specific
 * views, and every other type falls through to the base loader. Both request-type numbers are read
 * from Synergy settings on every call. A vacation request must carry StartDate and EndDate
 * properties, or a validation exception lists the missing ones. New requests and edit mode get the
 * editing interface. Otherwise the card interface of the container's "TimeOff" or "SickLeave"
 * entity is returned, and that may be null.
 */
using System;
using System.Linq;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.Exceptions;
using CyveTix.Synergy.Interfaces;
using TorveDor.Absence.ViewModels;
using TorveDor.Request.Helpers;
using TorveDor.Request.Repositories;

namespace TorveDor.Absence.Helpers
{
	public class AbsenceRequestLoader : BaseRequestLoader
	{
		private readonly IApplicationInfo applicationInfo;

		public AbsenceRequestLoader(IRequestRepository requestRepository,
			IApplicationInfo applicationInfo) : base(requestRepository)
		{
			this.applicationInfo = applicationInfo;
		}

		protected override Type DetermineViewModel(Request.Models.Request request, bool forEditMode, string identifier)
		{
			// -1 stands for an unset or empty setting; a non-numeric setting makes int.Parse throw
			// a FormatException.
			var vacationRequestType = -1;
			if (applicationInfo.SynergySettings["VacationRequestType"].Value != null &&
			    !string.IsNullOrEmpty(applicationInfo.SynergySettings["VacationRequestType"].Value.ToString()))
				vacationRequestType = int.Parse(applicationInfo.SynergySettings["VacationRequestType"].Value.ToString());

			var sickRequestType = -1;
			if (applicationInfo.SynergySettings["SickRequestType"].Value != null &&
			    !string.IsNullOrEmpty(applicationInfo.SynergySettings["SickRequestType"].Value.ToString()))
				sickRequestType = int.Parse(applicationInfo.SynergySettings["SickRequestType"].Value.ToString());

			// Vacation is tested before sick, so if both settings hold the same number, the
			// vacation branch wins.
			if (request.RequestType == vacationRequestType)
			{
				// Property names match case-insensitively, so "startdate" or "ENDDATE" also
				// counts.
				var endDate = request.RequestProperties.FirstOrDefault(x => "EndDate".Equals(x.Name, StringComparison.OrdinalIgnoreCase));

				var startDate = request.RequestProperties.FirstOrDefault(x => "StartDate".Equals(x.Name, StringComparison.OrdinalIgnoreCase));

				if (endDate == null || startDate == null)
				{
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
					sb.AppendLine(Translator.TranslateToDo("To function properly we are missing key fields:"));

					if (endDate == null)
						sb.AppendLine("- " + Translator.Translate("22526", "End date"));

					if (startDate == null)
						sb.AppendLine("- " + Translator.Translate("3392", "Start date"));

					throw new CalvetroValidationException(sb.ToString());

				}

				if (request.IsNew || forEditMode)
					return typeof(INewTimeOffViewModel);
				else
					return IoC.Container.Resolve<ICalvetroEntity>("TimeOff")?.CardConfiguration?.Interface;
			}

			if (request.RequestType == sickRequestType)
			{
				if (request.IsNew || forEditMode)
					return typeof(INewSickLeaveViewModel);
				else
					return IoC.Container.Resolve<ICalvetroEntity>("SickLeave")?.CardConfiguration?.Interface;
			}

			//If no special request type we send it on the generic V8 View Model
			return base.DetermineViewModel(request, forEditMode, identifier);
		}
	}
}
