/*
 * Contract for loading expense request list items, both an initial set and the next set.
 */
using System.Collections.Generic;
using TorveDor.Request.Models;
using System.Threading.Tasks;

using CyveTix.Repositories;

namespace TorveDor.Expense.Repositories
{
	public interface IExpenseRepository : IBaseRepository
	{
		Task<List<RequestListItem>> GetExpenses();

		Task<List<RequestListItem>> GetNextExpenses();
	}
}
