using CyveTix.App.Helpers;
using CyveTix.Synergy.Controls.CellModels;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;

namespace TorveDor.Request.HourEntry.Controls.CellModels
{
    /// <summary>
    /// The account field of a project hour entry: a field browser over the request's accounts.
    /// </summary>
    public class PSAAccountBrowserCellModel : EntityBrowserCellModel
    {
        public PSAAccountBrowserCellModel(IRequestProperty property, TorveDor.Request.Models.Request request, IRequestRepository requestRepository, INavigationService navigationService)
            : base(property, request.RequestType, request.RequestId, requestRepository, navigationService)
        {
        }
    }
}
