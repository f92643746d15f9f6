using CyveTix.App.Helpers;
using TorveDor.Social.DataSources;
using TorveDor.Social.Repositories;
using TorveDor.Social.Settings;
using TorveDor.Social.ViewModels;
using TorveDor.Social.Views;

namespace TorveDor.Social
{
    /// <summary>
    /// Wires the timeline module into the container; Register is expected to run once at startup
    /// before any social screen or push is resolved.
    /// </summary>
    public static class SocialModule
    {
        public static void Register(IDependencyRegistrator registrator)
        {
            registrator.Register<ISocialSettingsDataSource, SocialSettingsDataSource>();
            registrator.Register<ISocialRepository, SocialRepository>();
            registrator.RegisterViewModel<IActivityFeedViewModel, ActivityFeedViewModel, ActivityFeedView>();
            registrator.RegisterViewModel<IPostCardViewModel, PostCardViewModel, PostCardView>();
            // Replies reuse PostCardView, so a change to that view affects both post and reply
            // cards.
            registrator.RegisterViewModel<IReplyCardViewModel, ReplyCardViewModel, PostCardView>();
            registrator.RegisterViewModel<INewSocialPostSelectReceiversViewModel, NewSocialPostSelectReceiversViewModel, NewSocialPostSelectReceiversView>();
            registrator.RegisterViewModel<INewSocialPostSelectEntityViewModel, NewSocialPostSelectEntityViewModel, NewSocialPostSelectEntityView>();
            registrator.RegisterViewModel<INewSocialPostViewModel, NewSocialPostViewModel, NewSocialPostView>();
            // The settings view lives in the Request namespace while its view model is in this
            // module; moving either means updating this line.
            registrator.RegisterViewModel<ISocialPushSettingsViewModel, SocialPushSettingsViewModel, TorveDor.Request.Settings.SocialPushSettingsView>();
            // Registered as a popup so it can be shown through ShowPopUp, as the share handler
            // does.
            registrator.RegisterPopupViewModel<INewSocialPostMainViewModel, NewSocialPostMainViewModel, NewSocialPostMainView>();
            registrator.RegisterViewModel<IGroupsListViewModel, GroupsListViewModel, GroupsListView>();
            registrator.RegisterViewModel<IGroupCardViewModel, GroupCardViewModel, GroupCardView>();
            registrator.RegisterViewModel<IGroupInfoViewModel, GroupInfoViewModel, GroupInfoView>();
            // Makes "Share an update" appear as a target when attachments are opened into the app.
            registrator.Register<Core.App.Interfaces.IOpenInHandler, SocialOpenInHandler>();
        }
    }
}
