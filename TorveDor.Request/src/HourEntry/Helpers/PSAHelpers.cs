/*
 * Helpers for hour entry screens: formatting hour quantities, counting days, opening a new
 * capacity card prefilled from a planning cell, and testing a status for submission.
 * AddCapacityFromPlanningCell ties into HourEntryRequestLoader by loading with the AddCapacity
 * identifier.
 */
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Synergy.DataModels;
using TorveDor.Request.Helpers;
using TorveDor.Request.HourEntry.Controls.CellModels;
using TorveDor.Request.HourEntry.ViewModels;
using TorveDor.Request.Models;
using TorveDor.Request.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DryIoc;

namespace TorveDor.Request.HourEntry.Helpers
{
    public static class PSAHelpers
    {
        /// <summary>
        /// Returns the duration string for given quantity in hours. Quantity lower than 24 hours returns
        /// a string in 'h:mm' format. 24 hours or higher returns the total hours followed by ':mm'.
        /// </summary>
        public static string DurationStringFromQuantity(double? quantity)
        {
            if (quantity != null)
            {
                // The h specifier shows only the TimeSpan's hours component (0 to 23), so 25 hours
                // would print as 1:00; the 24-and-up branch avoids that. Example: 7.5 gives 7:30.
                if (quantity < 24)
                {
                    return TimeSpan.FromHours((double)quantity).ToString(@"h\:mm");
                }
                else
                {
                    // Whole hours are printed as a number and only the fraction becomes minutes:
                    // 30.25 gives 30 and 0.25 hours, which is 15 minutes, so 30:15.
                    return string.Format("{0}:{1}",
                            Math.Truncate((double)quantity),
                            TimeSpan.FromHours((double)quantity - Math.Truncate((double)quantity)).ToString("mm"));
                }
            }
            else
                return "";
        }

        public static int DaysBetween(DateTime startDate, DateTime endDate)
        {
            // TimeSpan.Days counts whole days and drops the remainder: ends 36 hours apart give 1,
            // and an end before the start gives a negative count.
            return (endDate - startDate).Days;
        }


        /// <summary>
        /// Creates a new request with Parameters based on the CapacityPlanningCellModel
        /// </summary>
        public static async Task AddCapacityFromPlanningCell(BaseViewModel sender, INavigationService navigationService, CapacityPlanningCellModel item,int requestType,int resid)
        {
            // Each property is named after the field it prefills; the request ID goes under
            // GuidFreeField3 and the cell's activity under ItemCode. Only StartDate,
            // GuidFreeField3, AccountID and ProjectNumber are flagged AddIfNotExistsInPrefill.
            RequestProperty<int?> requestTypeProperty = new RequestProperty<int?>() { Value = requestType, Name = "RequestType", DataType = DataType.Int };
            RequestProperty<DateTime?> startDateProperty = new RequestProperty<DateTime?>() { Value = item.Item.StartDate, Name = "StartDate", DataType = DataType.Date, AddIfNotExistsInPrefill = true };
            RequestProperty<DateTime?> endDateProperty = new RequestProperty<DateTime?>() { Value = item.Item.EndDate, Name = "EndDate", DataType = DataType.Date };
            RequestProperty<int?> resIDProperty = new RequestProperty<int?>() { Value = resid, Name = "ResourceID", DataType = DataType.Int };
            RequestProperty<Guid?> requestIDProperty = new RequestProperty<Guid?>() { Value = item.Item.RequestId, Name = "GuidFreeField3", DataType = DataType.Guid, AddIfNotExistsInPrefill = true };
            RequestProperty<Guid?> accountIDProperty = new RequestProperty<Guid?>() { Value = item.Item.AccountId, Name = "AccountID", DataType = DataType.Guid, AddIfNotExistsInPrefill = true };
            RequestProperty<string> projectNumberProperty = new RequestProperty<string>() { Value = item.Item.ProjectId, Name = "ProjectNumber", DataType = DataType.String, AddIfNotExistsInPrefill = true };
            RequestProperty<string> DeliverableCodeProperty = new RequestProperty<string>() { Value = item.Item.DeliverableCode, Name = "DeliverableCode", DataType = DataType.String };
            RequestProperty<Guid?> WBSLineProperty = new RequestProperty<Guid?>() { Value = item.Item.WBSLine, Name = "WBSLine", DataType = DataType.Guid };
            RequestProperty<string> ItemCode = new RequestProperty<string>() { Value = item.Item.Activity, Name = "ItemCode", DataType = DataType.String};

            var vm = IoC.Container.Resolve<IEntityLoader<Guid>>(RequestIdentifier.HourEntry);
            List<object> prefill = new List<Object>() { ItemCode,projectNumberProperty, DeliverableCodeProperty, WBSLineProperty,resIDProperty, accountIDProperty, requestIDProperty, startDateProperty, endDateProperty, requestTypeProperty };

            // AddCapacity is the identifier for which HourEntryRequestLoader.DetermineViewModel
            // returns IAddCapacityViewModel when the request type matches the hour planning
            // setting.
            var result = await vm.LoadNewEntityCard(prefill, RequestIdentifier.AddCapacity);

            // A null result ends the method without navigating; otherwise Item1 is the navigation
            // target and Item2 is opened in edit mode, carrying the planning row and the calling
            // view model to return to.
            if (result != null)
            {
                var navTo = new PSARequestNavigationParameter(result.Item2, CardMode.Edit) { CapacityItem = item.Item,BackTo = sender };
                await navigationService.NavigateTo(result.Item1, navTo);
            }
        }


        /// <summary>
        /// Checks if the Request can be submitted.
        /// </summary>
        public static bool CanSubmit(TorveDor.Request.Models.Request request)
        {
            // Only status IDs 0, 5 and 10 allow submitting; every other value returns false.
            if (request.StatusId == 5 || request.StatusId == 10 || request.StatusId == 0)
            {
                return true;
            }
            else
                return false;
        }
    }
}
