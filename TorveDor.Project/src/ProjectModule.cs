/*
 * Wires the project feature into dependency injection: one call to Register maps the repository,
 * settings data source and chat handler interfaces to their implementations, and binds the member
 * list, project list and remarks view models, plus the chat add-project view model, each to the
 * view that displays it.
 */
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using TorveDor.Project.DataSources;
using TorveDor.Project.Handlers;
using TorveDor.Project.Repositories;
using TorveDor.Project.Views;
using TorveDor.Project.ViewModels;

namespace TorveDor.Project
{
    public static class ProjectModule
    {
        /// <summary>
        /// Registers the Project Module
        /// </summary>
        public static void Register(IDependencyRegistrator registrator,
            bool simple = false)
        {
            registrator.Register<IProjectRepository, ProjectRepository>();
            registrator.RegisterViewModel<IMemberListViewModel, MemberListViewModel, MemberListView>();
            registrator.RegisterViewModel<IProjectListViewModel, ProjectListViewModel, ProjectListView>();
            registrator.RegisterViewModel<IRemarksViewModel, RemarksViewModel, RemarksView>();

            registrator.Register<IProjectSettingsDataSource, ProjectSettingsDataSource>();

            registrator.Register<IChatEntityHandler, ProjectChatHandler>();
            // Goes through the popup registration, unlike the three view models registered above.
            registrator.RegisterPopupViewModel<IChatAddProjectViewModel, ChatAddProjectViewModel, ChatAddProjectView>();
        }
    }
}
