using System.Threading.Tasks;
using CyveTix.App.Helpers;
using CyveTix.DataSources.DatabaseModels;
using CyveTix.DataSources.Interfaces;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;

namespace TorveDor.Request.ViewModels
{
    /// <summary>
    /// The request type list of the push settings: the tapped type is added to the types whose
    /// notifications are blocked, kept in the local DBRequestType table.
    /// </summary>
    public class PushRequestTypeListViewModel : RequestTypeListViewModel, IPushRequestTypeListViewModel
    {
        private readonly ISqlDataSource _sqlDataSource;

        public PushRequestTypeListViewModel(INavigationService navigationService, IRequestRepository requestRepository, ISqlDataSource sqlDataSource)
            : base(navigationService, requestRepository)
        {
            _sqlDataSource = sqlDataSource;
            AnalyticsScreenName = "PushRequestTypeList";
            Titlebar.SetTitle(Translator.Translate("43845", "Notification types"));
        }

        protected override async Task OnRequestTypeChosen(RequestType requestType)
        {
            var connection = _sqlDataSource.Connection;
            await connection.CreateTableAsync<DBRequestType>();
            await connection.InsertOrReplaceAsync(new DBRequestType
            {
                Type = requestType.ID,
                Description = requestType.RequestTypeDescription,
                Blocked = true
            });
            await NavigationService.GoBack();
        }
    }
}
