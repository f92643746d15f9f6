/*
 * Declares the calvetro entity named "Expense", adding no state of its own.
 */
using CyveTix.App.Models;

namespace TorveDor.Expense
{
    public sealed class ExpenseEntity : CalvetroEntity
    {
        public ExpenseEntity()
        {
        }

        public override string EntityName => "Expense";
    }
}
