/*
 * Holds the settings key naming the expense claim request type.
 */
namespace TorveDor.Expense.Constants
{
    public class ExpenseConstants
    {
        public const string ExpenseClaimRequestType = "ExpenseClaimRequestType";
    }
}
