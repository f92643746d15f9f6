/*
 * Declares an empty interface for the expense claim view model.
 */
namespace TorveDor.Expense.ViewModels
{
    public interface IExpenseClaimViewModel
    {
    }
}
