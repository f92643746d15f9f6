/*
 * Builds embedded resource paths for the expense SVG icons; each path ends in the field's own name
 * followed by .svg.
 */
namespace TorveDor.Expense.Constants
{
    public static class ExpenseIcons
    {
        /// <summary>
        /// For example, this resolves to TorveDor.Expense.Assets.Icons.Expense.svg.
        /// </summary>
        public static string Expense = $"TorveDor.Expense.Assets.Icons.{nameof(Expense)}.svg";
        public static string Account = $"TorveDor.Expense.Assets.Icons.{nameof(Account)}.svg";
        public static string Project = $"TorveDor.Expense.Assets.Icons.{nameof(Project)}.svg";
    }
}
