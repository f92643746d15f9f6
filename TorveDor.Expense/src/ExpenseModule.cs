using CyveTix.App.Helpers;
using TorveDor.Expense.Helpers;
using TorveDor.Expense.Repositories;
using TorveDor.Expense.ViewModels;
using TorveDor.Expense.Views;

namespace TorveDor.Expense
{
    public static class ExpenseModule
    {
        /// <summary>
        /// Registers the repository, the view models with their views, the entity loader and the
        /// open-in action.
        /// </summary>
        public static void Register(IDependencyRegistrator registrator)
        {
            registrator.Register<IExpenseRepository, ExpenseRepository>();

            registrator.RegisterViewModel<INewExpenseClaimViewModel, NewExpenseClaimViewModel, NewExpenseClaimView>();
            registrator.RegisterViewModel<IExpenseListViewModel, ExpenseListViewModel, ExpenseListView>();
            // Keyed "Expense": the open-in handler resolves the loader by this calvetro key, so both
            // strings must stay the same.
            registrator.Register<IEntityLoader<System.Guid>, ExpenseRequestLoader>(serviceKey: "Expense");
            registrator.Register<CyveTix.App.Interfaces.IOpenInHandler, ExpenseOpenInHandler>();
        }
    }
}
