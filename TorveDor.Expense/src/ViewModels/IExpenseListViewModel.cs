/*
 * Declares an empty interface for the expense list view model.
 */
namespace TorveDor.Expense.ViewModels
{
    public interface IExpenseListViewModel
    {
    }
}
