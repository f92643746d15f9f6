/*
 * Declares an empty interface for the new expense claim view model.
 */
namespace TorveDor.Expense.ViewModels
{
    public interface INewExpenseClaimViewModel
    {
    }
}
