/*
 * Declares a data source that posts string data to endpoints and a holder for the account list's
 * filter settings.
 */
using CyveTix.App.Controls.ViewModels;
using CyveTix.DataSources.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace TorveDor.Account.DataSources
{
    public interface IAccountDataSource : ISynergyDataSource
    {
        /// <summary>
        /// The class constraint limits T to reference types.
        /// </summary>
        Task<T> AccountPostAsync<T>(string endpoint, string postData, CancellationToken cancellationToken)
            where T : class;
    }

    public interface IAccountSettingsDataSource
    {
        FilterSettings AccountListFilterOption { get; set; }
    }
}
