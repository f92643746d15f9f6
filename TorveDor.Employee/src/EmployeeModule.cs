/*
 * Registers the Employee module with dependency injection in a single Register call. It adds the
 * repository, the list and team view models each paired with its view, a chat entity handler, and
 * a popup view model for adding employees to a chat.
 */
using CyveTix.App.Helpers;
using TorveDor.Employee.Handlers;
using TorveDor.Employee.Repositories;
using TorveDor.Employee.ViewModels;
using TorveDor.Employee.Views;

namespace TorveDor.Employee
{
    public static class EmployeeModule
    {
        /// <summary>
        /// Registers everything for the Employee module.
        /// </summary>
        /// <param name="registrator">The object used to do dependency injection.</param>
        public static void Register( IDependencyRegistrator registrator )
        {
            registrator.Register<IEmployeeRepository, EmployeeRepository>();

            registrator.RegisterViewModel<IEmployeeListViewModel, EmployeeListViewModel, EmployeeListView>();
            registrator.RegisterViewModel<ITeamViewModel, TeamViewModel, TeamView>();

            // The interface name is fully qualified because CyveTix.App.Interfaces is not among
            // this file's using directives.
            registrator.Register<CyveTix.App.Interfaces.IChatEntityHandler, EmployeeChatHandler>();

            // The add-employee chat view is registered as a popup rather than through
            // RegisterViewModel like the views above.
            registrator.RegisterPopupViewModel<IChatAddEmployeeViewModel, ChatAddEmployeeViewModel, ChatAddEmployeeView>();
        }
    }
}
