/*
 * Picks the view model type for a request, returning one only when the request's type matches the
 * expense claim request type read from the Synergy settings. New requests and edits get the new
 * expense claim view model. Other matching requests get the interface from the card configuration
 * of the entity registered as "Expense" in the IoC container. Any other request yields null.
 */
using CyveTix.App;
using CyveTix.Synergy.Interfaces;
using TorveDor.Expense.ViewModels;
using TorveDor.Request.Helpers;
using TorveDor.Request.Repositories;
using System;
using DryIoc;

namespace TorveDor.Expense.Helpers
{
    public class ExpenseRequestLoader : BaseRequestLoader
    {
        readonly IApplicationInfo _applicationInfo;

        public ExpenseRequestLoader(IRequestRepository requestRepository, IApplicationInfo applicationInfo) : base(requestRepository)
        {
            _applicationInfo = applicationInfo;
        }

        protected override Type DetermineViewModel(Request.Models.Request request, bool forEditMode, string identifier)
        {
            // -1 remains when the setting is missing or empty, so only a request whose type is -1
            // would match; a non-numeric setting makes int.Parse throw FormatException.
            var requestType = -1;

            if (_applicationInfo.SynergySettings["ExpenseClaimRequestType"]?.Value != null && !string.IsNullOrEmpty(_applicationInfo.SynergySettings["ExpenseClaimRequestType"].Value.ToString()))
            {
                requestType = int.Parse(_applicationInfo.SynergySettings["ExpenseClaimRequestType"].Value.ToString());
            }

            if (request.RequestType == requestType)
            {
                if (request.IsNew || forEditMode)
                {
                    return typeof(INewExpenseClaimViewModel);
                }
                else
                {
                    // A matching request that is neither new nor being edited is shown with the
                    // card interface of the "Expense" entity; a null entity or card configuration
                    // gives null.
                    var entity = IoC.Container.Resolve<CyveTix.App.Models.ICalvetroEntity>("Expense");
                    return entity?.CardConfiguration?.Interface;
                }
            }

            return null;
        }
    }
}
