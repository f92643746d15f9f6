/*
 * Wires the social module into the dependency container and wipes its device-side tables. Register
 * binds the settings data source, the repository, the open-in handler and each view model to its
 * view. The new-post entry screen is registered as a popup, and the reply card reuses the post
 * card view. ResetDatabase works through the registered SQL data source and returns early when any
 * link to a connection is missing.
 */
using DryIoc;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.DataSources.DatabaseModels;
using CyveTix.DataSources.Interfaces;
using TorveDor.Social.DataSources;
using TorveDor.Social.Repositories;
using TorveDor.Social.Settings;
using TorveDor.Social.ViewModels;
using TorveDor.Social.Views;

namespace TorveDor.Social
{
    public static class SocialModule
    {
        public static void Register(IDependencyRegistrator registrator)
        {
            registrator.Register<ISocialSettingsDataSource, SocialSettingsDataSource>();
            registrator.Register<ISocialRepository, SocialRepository>();
            // Each RegisterViewModel call pairs a view model interface and implementation with the
            // view that displays it, so two view models can share one view.
            registrator.RegisterViewModel<IActivityFeedViewModel, ActivityFeedViewModel, ActivityFeedView>();
            registrator.RegisterViewModel<IPostCardViewModel, PostCardViewModel, PostCardView>();
            registrator.RegisterViewModel<IReplyCardViewModel, ReplyCardViewModel, PostCardView>();
            registrator.RegisterViewModel<INewSocialPostSelectReceiversViewModel, NewSocialPostSelectReceiversViewModel, NewSocialPostSelectReceiversView>();
            registrator.RegisterViewModel<INewSocialPostSelectEntityViewModel, NewSocialPostSelectEntityViewModel, NewSocialPostSelectEntityView>();
            registrator.RegisterViewModel<INewSocialPostViewModel, NewSocialPostViewModel, NewSocialPostView>();
            registrator.RegisterViewModel<ISocialPushSettingsViewModel, SocialPushSettingsViewModel, SocialPushSettingsView>();
            registrator.RegisterPopupViewModel<INewSocialPostMainViewModel, NewSocialPostMainViewModel, NewSocialPostMainView>();
            registrator.RegisterViewModel<IGroupsListViewModel, GroupsListViewModel, GroupsListView>();
            registrator.RegisterViewModel<IGroupCardViewModel, GroupCardViewModel, GroupCardView>();
            registrator.RegisterViewModel<IGroupInfoViewModel, GroupInfoViewModel, GroupInfoView>();
            registrator.Register<CyveTix.App.Interfaces.IOpenInHandler, SocialOpenInHandler>();
        }

        /// <summary>
        /// Empties the tables this module keeps on the device (blocked push types, muted groups,
        /// recently used receivers), so a reset account leaves none of them behind. Does nothing
        /// before the database is registered.
        /// </summary>
        public static void ResetDatabase()
        {
            // IfUnresolved.ReturnDefault gives null instead of throwing when ISqlDataSource is not
            // registered, and each ?. step carries that null to the check below.
            var connection = IoC.Container?.Resolve<ISqlDataSource>(IfUnresolved.ReturnDefault)?.Connection?.GetConnection();
            if (connection == null)
            {
                return;
            }

            // Creating each table before DeleteAll means the delete has a table to act on even on
            // a device that never wrote these rows.
            connection.CreateTable<DBSocialPushType>();
            connection.DeleteAll<DBSocialPushType>();
            connection.CreateTable<DbSocialMutedGroup>();
            connection.DeleteAll<DbSocialMutedGroup>();
            connection.CreateTable<DbSocialRecentReceiverEmployee>();
            connection.DeleteAll<DbSocialRecentReceiverEmployee>();
            connection.CreateTable<DbSocialRecentReceiverGroup>();
            connection.DeleteAll<DbSocialRecentReceiverGroup>();
        }
    }
}
