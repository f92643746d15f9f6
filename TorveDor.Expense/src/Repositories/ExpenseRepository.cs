/*
 * Fetches expense claims page by page from the request search list service. Results are filtered
 * to the request type read from the Synergy settings and ordered by modified date, newest first.
 * GetExpenses loads the first page and stores the data source's skip token. GetNextExpenses sends
 * that token to fetch the following page, so it only makes progress after GetExpenses. Both
 * convert the raw items through RequestRepository, sorted by modified date descending.
 */
using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Repositories;
using CyveTix.Repositories.Interfaces;
using CyveTix.Synergy.Interfaces;
using TorveDor.Request.DataModels;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorveDor.Expense.Repositories
{
    public class ExpenseRepository : BaseRepository, IExpenseRepository
    {
        /// <summary>
        /// Null when the setting is missing or empty, in which case every endpoint built is an
        /// empty string.
        /// </summary>
        readonly int? _expenseClaimRequestType;
        readonly ISynergyDataSource _dataSource;

        public ExpenseRepository(ISynergyDataSource dataSource, IApplicationInfo appInfo)
        {
            // This runs during construction, so a non-numeric setting makes int.Parse throw and
            // the repository is not created.
            if (appInfo.SynergySettings["ExpenseClaimRequestType"].Value != null && !string.IsNullOrEmpty(appInfo.SynergySettings["ExpenseClaimRequestType"].Value.ToString()))
            {
                _expenseClaimRequestType = int.Parse(appInfo.SynergySettings["ExpenseClaimRequestType"].Value.ToString());
            }

            _dataSource = dataSource;
        }

        public async Task<List<RequestListItem>> GetExpenses()
        {
            var items = 
                await _dataSource.GetListAsync<RequestListItemData>(CreateExpensesEndpoint(isNext: false), CancellationTokenSource.Token);
            
            // Replaced after every fetch; a null or empty token later stops GetNextExpenses.
            SkipToken = _dataSource.SkipToken;

            return RequestRepository.ConvertToRequestListFromData(items, SortingOption.ModifiedDateDescending);
        }

        public string SkipToken { get; set; }

        public async Task<List<RequestListItem>> GetNextExpenses()
        {
            // No token means no further page, so an empty list is returned without calling the
            // data source.
            if (string.IsNullOrEmpty(SkipToken))
            {
                return new List<RequestListItem>();
            }

            var items = 
                await _dataSource.GetListAsync<RequestListItemData>(CreateExpensesEndpoint(isNext: true), CancellationTokenSource.Token);
            
            SkipToken = _dataSource.SkipToken;

            return RequestRepository.ConvertToRequestListFromData(items, SortingOption.ModifiedDateDescending);
        }

        string CreateExpensesEndpoint(bool isNext)
        {
            if (_expenseClaimRequestType != null)
            {
                // Pages hold 20 items; with a request type of 5, for example, the filter is
                // RequestType equal to 5.
                var endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/RequestSearchList")
                {
                    Top = 20,
                    Filters = new List<IFilter> { new IntegerFilter("RequestType", _expenseClaimRequestType.Value) },
                    OrderBy = "ModifiedDate desc",
                };

                // Only follow-up pages carry the skip token; the first page always starts from the
                // beginning.
                if (isNext)
                {
                    endpointBuilder.SkipToken = SkipToken;
                }

                return endpointBuilder.Build();
            }

            // Without a configured request type there is no filter to apply, so an empty endpoint
            // is returned.
            return string.Empty;
        }
    }
}
