using CyveTix.App.Helpers;
using CyveTix.Synergy.Controls.CellModels;
using CyveTix.Synergy.DataModels;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;

namespace TorveDor.Request.HourEntry.Controls.CellModels
{
    /// <summary>
    /// The account field of a project hour entry: a field browser over the request's accounts.
    /// </summary>
    public class PSAAccountBrowserCellModel : EntityBrowserCellModel
    {
        public PSAAccountBrowserCellModel(IEntityProperty property, TorveDor.Request.Models.Request request, IRequestRepository requestRepository, INavigationService navigationService)
            : base(property, request.RequestType, request.RequestId, requestRepository, navigationService)
        {
        }

        /// <summary>
        /// Looks the account up again once a project is chosen: the project's account is shown
        /// at once, and a single account of the project is picked.
        /// </summary>
        public void DoPrefetch(string accountName)
        {
            if (!string.IsNullOrEmpty(accountName))
            {
                Property.BrowserDisplayDescription = accountName;
                Refresh();
            }

            DoPrefetch();
        }
    }
}
