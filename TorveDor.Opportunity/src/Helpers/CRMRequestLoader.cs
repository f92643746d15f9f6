/*
 * Chooses a request's view model type: sales-budget requests take the card interface of the
 * container's SalesForecast entity, and all others get null.
 */
using DryIoc;
using CyveTix.App;
using CyveTix.App.Models;
using CyveTix.Synergy.Interfaces;
using TorveDor.Request.Helpers;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using System;

namespace ObvoDex.Helpers
{
    public class CRMRequestLoader : BaseRequestLoader
    {
        private readonly IApplicationInfo _applicationInfo;

        public CRMRequestLoader(IRequestRepository requestRepository, IApplicationInfo applicationInfo) : base(requestRepository)
        {
            _applicationInfo = applicationInfo;
        }

        protected override Type DetermineViewModel(Request request, bool forEditMode, string identifier)
        {
            // The ?. chain also yields null when the resolved entity or its card configuration is
            // null.
            return request.UseInSalesBudget
                ? IoC.Container.Resolve<ICalvetroEntity>("SalesForecast")?.CardConfiguration?.Interface
                : null;
        }
    }
}
