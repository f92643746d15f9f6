/*
 * Backs the detail screen of a single social post. When post data arrives, OnDataRetrieved sets
 * the title, builds a PostCardCellModel for the post, attaches its tap events to the handlers here
 * and loads the comments through the repository. The handlers turn taps into navigation, flyouts,
 * system launcher calls, like and poll-vote requests, and analytics events. After a comment is
 * posted, the "UpdateCommentsInPostCard" message sent through MessagingCenter reaches this
 * instance's own subscription, which reloads the comments; OnViewDestroyed removes that
 * subscription. Post, Cell, IsLoading and PostCommentEnabled are shared state that the handlers
 * toggle around their asynchronous work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels;
using CyveTix.App.ViewModels.WebViewer;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.DataSources.Interfaces;
using CyveTix.Synergy.Interfaces;
using TorveDor.Social.CellModels;
using TorveDor.Social.Controls;
using TorveDor.Social.Helpers;
using TorveDor.Social.Models;
using TorveDor.Social.Repositories;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace TorveDor.Social.ViewModels
{
    public class PostCardViewModel : BasePostCardModel, IPostCardViewModel
    {
        private string content;
        private PostCardCellModel cell;
        public string Content
        {
            get => content;
            private set => SetProperty(ref content, value);
        }

        /// <summary>
        /// Stays null until OnDataRetrieved runs with a non-null Post, which is why the appearing,
        /// refresh and poll code reach it through null-conditional access.
        /// </summary>
        public PostCardCellModel Cell
        {
            get => cell;
            private set => SetProperty(ref cell, value);
        }

        /// <summary>
        /// Every analytics event raised in this class uses AnalyticsScreenName as its screen
        /// argument.
        /// </summary>
        public PostCardViewModel(ISocialRepository repository, INavigationService navigationService, ISettingsDataSource settingsDataSource, IApplicationInfo applicationInfo) : base(repository, navigationService, settingsDataSource, applicationInfo)
        {
            AnalyticsScreenName = "PostCard";
            _applicationInfo = applicationInfo;
        }

        /// <summary>
        /// Runs as async void from the comment command, so callers cannot await it, and failures
        /// are handled inside.
        /// </summary>
        protected override async void HandlePostCommentCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ReplyButtonTapped");
            // Input that is only whitespace is dropped without a request; for example "  \n  "
            // trims to an empty string, and the method returns before PostCommentEnabled changes.
            if (string.IsNullOrEmpty(MyComment?.Trim().Replace("\n", "")))
            {
                return;
            }

            var commentText = MyComment?.Trim();
            // The post button is disabled while the request is in flight so the same comment
            // cannot be sent twice.
            PostCommentEnabled = false;
            try
            {
                // The comment is posted under the current user's social identity against this
                // post, and the returned comment is appended to the local list straight away.
                var comment = await _repository.PostComment(_applicationInfo.UserInfo.SocialIdentity.ToString(), commentText, Post.Identifier, "");
                Post.Comments.Add(comment);
            }
            catch (CalvetroAuthenticationException e)
            {
                await Utilities.HandleAuthenticationException(e);
            }
            catch (Exception exception)
            {
                // On a general failure the button is re-enabled and the method returns before
                // MyComment is cleared, so the typed text stays available for a retry.
                AnalyticsCore.SendEvent(AnalyticsScreenName, "CommentedWithFailure");
                PostCommentEnabled = true;
                await Utilities.HandleException(exception);
                return;
            }

            // These steps run after success and after an authentication failure alike, so the input
            // is cleared and the button re-enabled even when the comment was not saved.
            AnalyticsCore.SendEvent(AnalyticsScreenName, "Comment Posted");
            MyComment = string.Empty;
            // The first message lets feed views update their copy of the post. This instance
            // receives the second one through the subscription in OnDataRetrieved, which triggers
            // RefreshComments and replaces Post.Comments with the list from the server.
            MessagingCenter.Send<SocialPost>(Post, "UpdateCommentInFeed");
            MessagingCenter.Send<BasePostCardModel>(this, "UpdateCommentsInPostCard");
            IsRefreshing = false;
            PostCommentEnabled = true;
            PostCommentWaterMarkVisible = true;
        }

        /// <summary>
        /// Forwards appearance to the cell; before any data has been retrieved, Cell is null and
        /// only the base handling runs.
        /// </summary>
        protected override async void OnViewIsAppearing(object sender, EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);
            Cell?.OnCellAppearing();
        }

        protected override async void OnDataRetrieved()
        {
            if (Post != null)
            {
                // Title selection: both news types get the translated news title, a non-blank
                // SenderName X gives "X's post", and anything else gets the translated generic
                // post title.
                if (Post.Type == PostType.realNews ||  Post.Type == PostType.news)
                {
                    Titlebar.Title = Translator.Translate("32264", "News") ?? "";
                }
                else if (!string.IsNullOrWhiteSpace(Post.SenderName))
                {
                    Titlebar.Title = Post.SenderName + Translator.TranslateToDo("'s post");
                }
                else
                {
                    Titlebar.Title = Translator.Translate("42860", "post") ?? "";
                }

                // A new cell model is built from the retrieved post, and the handlers below are
                // attached to that instance.
                Cell = new PostCardCellModel(Post, _applicationInfo, _settingsDataSource);
                Cell.EntityTapped += Cell_EntityTapped;
                Cell.NewsTapped += Cell_NewsTapped;
                Cell.ImageTapped += Cell_ImageTapped;
                Cell.ShowMorePhotosTapped += Cell_ShowMorePhotosImagesTapped;
                Cell.SenderTapped += Cell_SenderTapped;
                Cell.LikeTapped += Cell_LikeTapped;
                Cell.ReshareTapped += Cell_ReshareTapped;
                Cell.MoreOptionsTapped += Cell_MoreOptionsTapped;
                Cell.VoteTapped += Cell_VoteTapped;
                Cell.PollImageTapped += Cell_PollImageTapped;

                // Comments finish loading before the comment button is enabled and the loading
                // indicator is cleared.
                await RefreshComments();
                PostCommentEnabled = true;
                IsLoading = false;

                // Any BasePostCardModel that sends this message, this one included after posting a
                // comment, causes a comment reload here.
                MessagingCenter.Subscribe<BasePostCardModel>(this, "UpdateCommentsInPostCard", async (x) =>
                {
                    await RefreshComments();
                });

            }
        }

        public override void OnViewDestroyed()
        {
            base.OnViewDestroyed();
            // Matches the subscription made in OnDataRetrieved.
            MessagingCenter.Unsubscribe<BasePostCardModel>(this,  "UpdateCommentsInPostCard");
        }

        /// <summary>
        /// A resId of 0 is ignored entirely, and IsLoading is left unchanged.
        /// </summary>
        private async void Cell_SenderTapped(object sender, int resId)
        {
            if (resId != 0)
            {
                IsLoading = true;
                AnalyticsCore.SendEvent(AnalyticsScreenName, "SenderButtonTapped");
                // A sender that is a TimeLineCellModel whose post comes from a group opens that
                // group's card after it is fetched by SenderGroupId. Any other sender leads to
                // resource navigation with resId.
                if ((sender as TimeLineCellModel)?.Post != null && ((sender as TimeLineCellModel)?.Post.SenderIsGroup ?? false))
                {
                    var group = await _repository.GetGroup(_applicationInfo.UserInfo.SocialIdentity!.ToString(), (sender as TimeLineCellModel)?.Post.SenderGroupId.ToString());
                    await _navigationService.NavigateTo<IGroupCardViewModel>(group);
                }
                else
                {
                    await _navigationService.NavigateToEntity("Resource", resId);
                }

                IsLoading = false;
            }
        }

        /// <summary>
        /// The gallery view model comes from the container, and the list of image strings from the
        /// cell is passed to it as the flyout parameter.
        /// </summary>
        private void Cell_ShowMorePhotosImagesTapped(object sender, List<string> e)
        {
            var vm = IoC.Container.Resolve<IImageGalleryViewModel>() as ImageGalleryViewModel; 
            _navigationService.ShowFlyout<IImageGalleryViewModel>(vm, e);
        }

        private void Cell_ImageTapped(object sender, ImageLargeViewParameter parameter)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "AttachmentTapped");
            _navigationService.ShowTransparentFlyout<IImageLargeViewModel>(parameter);
        }

        private async void Cell_NewsTapped(object sender, SocialAttachedDocument e)
        {
            // The document URL is the configured SynergyAddress, then "/docs/", then the
            // attachment's Link, with "&Action=Content" appended.
            var url = $"{_settingsDataSource.SynergyAddress}/docs/{e.Link}&Action=Content"; 
            await _navigationService.NavigateTo<IWebViewerViewModel>(new WebViewerNavigationParameter(new Uri(url), e.Title, false));
        }

        /// <summary>
        /// Dispatches on the runtime type of the tapped attachment and shows the loading indicator
        /// while any navigation or fetch runs.
        /// </summary>
        private async void Cell_EntityTapped(object sender, BaseSocialAttachedObject e)
        {
            IsLoading = true;
            // This document check stands outside the else-if chain below, and that chain is still
            // tested afterwards.
            if (e is SocialAttachedDocument document)
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "EntityTapped");
                if (!string.IsNullOrEmpty(e.EntityValue))
                {
                    // The document's EntityValue must be GUID text, because the Guid constructor
                    // parses it.
                    await _navigationService.NavigateToEntity("Document", new Guid(document.EntityValue));
                }
            }

            if (e is SocialAttachedItem item)
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "EntityTapped");
                if (!string.IsNullOrEmpty(e.EntityValue))
                {
                    // Items are navigated to with EntityValue passed as a string, without parsing.
                    await _navigationService.NavigateToEntity("Item", item.EntityValue);
                }
            }
            else if (e is SocialAttachedAccount account)
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "EntityTapped");
                if (!string.IsNullOrEmpty(e.EntityValue))
                {
                    await _navigationService.NavigateToEntity("Account", new Guid(account.EntityValue));
                }
            }
            else if (e is SocialAttachedURL url)
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "EntityTapped");
                // A URL attachment is opened in the system launcher only when FriendlyName parses
                // as an absolute URI; otherwise nothing happens.
                if (!string.IsNullOrEmpty(url.FriendlyName) && Uri.TryCreate(url.FriendlyName, UriKind.Absolute, out var uri))
                {
                    Xamarin.Essentials.Launcher.OpenAsync(uri);
                }
            }
            else if (e is SocialAttachedPerson person)
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "EntityTapped");
                // Person navigation needs a positive PersonId.
                if (person.PersonId > 0)
                {
                    await _navigationService.NavigateToEntity("Resource", person.PersonId);
                }
            }
            else if (e is SocialAttachedEntityRequest request)
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "EntityTapped");
                await _navigationService.NavigateToEntity("Request", request.RequestId);
            }
            else if (e is SocialAttachedOpportunity opportunity)
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "EntityTapped");
                if (!string.IsNullOrEmpty(opportunity.EntityValue))
                {
                    // The opportunity's EntityValue must be integer text for int.Parse.
                    await _navigationService.NavigateToEntity("Opportunity", int.Parse(opportunity.EntityValue));
                }
            }
            else if (e is SocialAttachedWorkSpace workSpace)
            {
                // Workspaces open in the system launcher at the site's "/docs/" path followed by
                // the workspace Link.
                Xamarin.Essentials.Launcher.OpenAsync(new Uri(_settingsDataSource.SynergyAddress + "/docs/" + workSpace.Link));
            }
            else if (e is SocialAttachedGroupInfo group)
            {
                var groupInfo =
                    await _repository.GetGroup(_applicationInfo.UserInfo.SocialIdentity!.ToString(),
                        group.Identifier);

                // If the repository returns no group, no navigation takes place.
                if (groupInfo != null)
                {
                    await _navigationService.NavigateTo<IGroupCardViewModel>(groupInfo);
                }
            }
            else if (e is SocialAttachedAttachment att)
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "AttachmentTapped");
                // Attachments are routed by a case-insensitive match on the URL. A URL containing
                // "sysimage" opens in the in-app web viewer, one containing "docbinblob" is
                // downloaded and launched locally, and any other attachment is ignored.
                if (att.attachmentURL.ToLowerInvariant().Contains("sysimage"))
                {
                    var newurl = $"{_settingsDataSource.SynergyAddress}/docs/{att.attachmentURL}";
                    await _navigationService.NavigateTo<IWebViewerViewModel>(new WebViewerNavigationParameter(new Uri(newurl), att.attachmentFileName, false));
                }
                else if (att.attachmentURL.ToLowerInvariant().Contains("docbinblob"))
                {
                    var file = "/docs/" + att.attachmentURL;
                    FileHelper.LaunchFile(await _repository.GetFile(file, att.attachmentFileName), att.attachmentFileName);
                }
            }
            IsLoading = false;
        }

        /// <summary>
        /// The tap is acted on only when the container resolves the concrete
        /// NewSocialPostMainViewModel. The tapped post is set as ReshareMe before the composer
        /// opens as a popup of the Post type.
        /// </summary>
        private void Cell_ReshareTapped(object o, SocialPost socialPost)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ReshareTapped");
            if (IoC.Container.Resolve<INewSocialPostMainViewModel>() is NewSocialPostMainViewModel vm)
            {
                vm.ReshareMe = socialPost;
                _navigationService.ShowPopUp<INewSocialPostMainViewModel>(vm, new PostParameter() { Type = NewPostType.Post }, true);
            }
         }

        protected override async Task RefreshComments()
        {
            IsLoading = true;
            try
            {
                // Comment loading errors other than authentication are swallowed, leaving the
                // current comment cells as they were. The bottom bar counts the post's comments,
                // so it is built again from the ones just loaded.
                var comments = await _repository.GetCommentsForPost(Post.Identifier);
                // Cells are built from the freshly loaded list before it replaces Post.Comments.
                BuildCommentCells(comments);
                Post.Comments = comments;
                Cell?.RefreshBottomBar();
            }
            catch (CalvetroAuthenticationException e)
            {
                await Utilities.HandleAuthenticationException(e);
            }
            catch (Exception)
            {
            }
            // Both catch blocks fall through to this line, so the loading indicator is cleared
            // whether or not the load succeeded.
            IsLoading = false;
        }

        protected override async Task HandleLikeTapped(object sender, SocialPost p)
        {
            // Adds nothing to the base behaviour; it exists only as an override.
            await base.HandleLikeTapped(sender, p);
        }

        private async void Cell_LikeTapped(object sender, SocialPost e)
        {
            await HandleLikeTapped(sender, e);
            // The bottom bar is rebuilt to show the new like state, then "Liked" carries the post
            // to any other subscribers.
            Cell?.RefreshBottomBar();
            MessagingCenter.Send<SocialPost>(e, "Liked");
        }

        private async void Cell_PollImageTapped(object sender, SocialAttachedPollInfo e)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "PollImageTapped");
            string url = "";
            // A closed poll with no votes shows its VoteCloseImageSource image in the web viewer.
            // Every other poll downloads its vote chart and opens it as a local file.
            if (e.PollVoteCount == 0 && e.PollStatus == PollStatus.Closed)
            {
                url = $"{_settingsDataSource.SynergyAddress}/docs/{e.VoteCloseImageSource}";
                await _navigationService.NavigateTo<IWebViewerViewModel>(new WebViewerNavigationParameter(new Uri(url), "chart.png", false));
            }
            else
            {
                try
                {
                    // Each "../" becomes "/", so a relative path such as "../img/c.jpg" becomes
                    // "/img/c.jpg" before it is requested from the repository.
                    url = e.PollVoteChartUrl.Replace("../", "/") ?? "";
                    var file = await _repository.GetFile(url, "Chart.jpg");
                    FileHelper.LaunchFile(file, "Chart.jpg");
                }
                catch (CalvetroAuthenticationException exception)
                {
                    await Utilities.HandleAuthenticationException(exception);
                }
                catch (Exception exception)
                {
                    await Utilities.HandleException(exception);
                }

            }
        }

        private void Cell_VoteTapped(object sender, List<Vote> votes)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "VoteTapped");
            // A null or empty vote list raises only the analytics event.
            if (votes != null && votes.Count > 0)
            {
                // Votes are cast against the first poll attachment on the post.
                var poll = Post.GetAttachmentsOfType(SocialAttachmentType.poll).FirstOrDefault() as SocialAttachedPollInfo;
                    // The vote request runs on the thread pool, so the handler returns at once and
                    // the cell is not blocked.
                    Task.Run(async () =>
                    {
                        try
                        {
                            List<string> voteIds = new List<string>();
                            foreach (var v in votes)
                            {
                                voteIds.Add(v.VoteId);
                            }
                            
                            var result = await _repository.VoteForPoll(Post.Identifier, poll.PollID, voteIds);
                            if (!result.VoteError)
                            {
                                // After a successful vote, the post is fetched again so its
                                // tallies come from the server, and Post is replaced.
                                Post = await _repository.GetPostById(Post.Identifier);
                                if (Post != null)
                                {
                                    // The cell's poll container and the "PollVoted" subscribers
                                    // are updated on the main thread, because this code runs on a
                                    // background thread.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        Cell?.PollContainer?.Rebuild(Post);
                                        MessagingCenter.Send<SocialPost>(Post, "PollVoted");
                                    });
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            // Every failure in the vote flow, authentication errors included, goes
                            // through the general exception handler.
                            await Utilities.HandleException(exception);
                        }
                        
                    }).ConfigureAwait(false);
            }
        }
    }
}
