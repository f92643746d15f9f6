/*
 * Shows a group's details, its member list split into managers and owner versus other members,
 * join and leave actions, and a notification toggle. The toggle is persisted as the presence or
 * absence of a muted-group row in the local SQL database. Parameter must be set before
 * OnInitialized, which starts the member load, fills the text fields, reads the mute row to set
 * NotificationsEnabled, reads the current user's social identity used by join and leave, sets
 * button visibility, and starts the image download. Join and leave call the repository, update
 * Parameter.UserIsMember, recompute which controls are visible and broadcast "GroupRefresh" so
 * other views can reload.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources.DatabaseModels;
using CyveTix.DataSources.Interfaces;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Helpers.Collections;
using CyveTix.Synergy.Helpers;
using CyveTix.Synergy.Interfaces;
using TorveDor.Social.CellModels;
using TorveDor.Social.Constants;
using TorveDor.Social.Models;
using TorveDor.Social.Repositories;
using Xamarin.Forms;


namespace TorveDor.Social.ViewModels
{
    public class GroupInfoViewModel : BaseViewModel, IGroupInfoViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly ISocialRepository _socialRepository;
        private readonly IApplicationInfo _applicationInfo;
        private readonly ISqlDataSource _sqlDataSource;
        /// <summary>
        /// Filled in OnInitialized from the current user's social identity. Join and leave send it
        /// together with the group identifier.
        /// </summary>
        private string _socialIdentifier;
        /// <summary>
        /// Backing value for NotificationsEnabled. True means no muted row exists for this group.
        /// It starts false, which matters for the first assignment in OnInitialized.
        /// </summary>
        private bool _notificationsEnabled;
        /// <summary>
        /// Set at the end of OnInitialized. CheckNotifications sends toggle analytics only when it
        /// reads this as true.
        /// </summary>
        private bool _initialized;
        private bool _bigLoaded;

        /// <summary>
        /// Each read creates a new stream from the embedded SVG icon.
        /// </summary>
        public Stream JoinIcon => SvgIconLoader.GetStream(GetType(), SocialIcons.JoinGroup);
        public Stream LeaveIcon => SvgIconLoader.GetStream(GetType(), SocialIcons.LeaveGroup);

        private SocialGroup _parameter;
        public SocialGroup Parameter
        {
            get => _parameter;
            set
            {
                if (Equals(_parameter, value))
                    return;
                _parameter = value;
                OnPropertyChanged();
            }
        }
        
        private TitlebarViewModel _titlebar;
        public TitlebarViewModel Titlebar
        {
            get => _titlebar;
            set
            {
                if (Equals(_titlebar, value))
                    return;
                _titlebar = value;
                OnPropertyChanged();
            }
        }
        
        public string NotificationsLabel => Translator.Translate("42017", "Notifications");
        public string SettingsLabel => Translator.Translate("8799", "Settings");
        public string GroupDescriptionLabel => Translator.Translate("4243", "Description");
        public string MandatoryLabel => Translator.Translate("42608", "Mandatory group");
        public string JoinLabel => Translator.Translate("42676", "Join");
        public string LeaveLabel => Translator.Translate("42666", "Leave");
        
        private bool _joinVisible;
        public bool JoinVisible
        {
            get => _joinVisible;
            set
            {
                if (_joinVisible == value)
                    return;
                _joinVisible = value;
                OnPropertyChanged();
            }
        }

        private bool _leaveVisible;
        public bool LeaveVisible
        {
            get => _leaveVisible;
            set
            {
                if (_leaveVisible == value)
                    return;
                _leaveVisible = value;
                OnPropertyChanged();
            }
        }
        
        private bool _notificationsVisible;
        public bool NotificationsVisible
        {
            get => _notificationsVisible;
            set
            {
                if (_notificationsVisible == value)
                    return;
                _notificationsVisible = value;
                OnPropertyChanged();
            }
        }
        
        private bool _settingsEnabled;
        public bool SettingsEnabled
        {
            get => _settingsEnabled;
            set
            {
                if (_settingsEnabled == value)
                    return;
                _settingsEnabled = value;
                OnPropertyChanged();
            }
        }
        
        private string _groupTitle;

        public string GroupTitle
        {
            get => _groupTitle;
            set
            {
                if (string.Equals(_groupTitle, value, StringComparison.Ordinal))
                    return;
                _groupTitle = value;
                OnPropertyChanged();
            }
        }

        private string _groupDescription;

        public string GroupDescription
        {
            get => _groupDescription;
            set
            {
                if (string.Equals(_groupDescription, value, StringComparison.Ordinal))
                    return;
                _groupDescription = value;
                OnPropertyChanged();
            }
        }

        private ImageSource _groupImage;
        
        public ImageSource GroupImage
        {
            get => _groupImage;
            set
            {
                if (Equals(_groupImage, value))
                    return;
                _groupImage = value;
                OnPropertyChanged();
            }
        }

        private bool _mandatoryVisible;
        
        public bool MandatoryVisible
        {
            get => _mandatoryVisible;
            set
            {
                if (_mandatoryVisible == value)
                    return;
                _mandatoryVisible = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Holds zero, one or two sections: managers and owner first, then other members. Empty
        /// sections are never added.
        /// </summary>
        private ObservableCollection<GroupingCollection<GroupMemberCellModel>> _members;
        public ObservableCollection<GroupingCollection<GroupMemberCellModel>> Members
        {
            get => _members;
            set
            {
                if (Equals(_members, value))
                    return;
                _members = value;
                OnPropertyChanged();
            }
        }

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                if (_isRefreshing == value)
                    return;
                _isRefreshing = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The database update starts before the new value is stored. CheckNotifications is async
        /// void, so the setter returns before the write finishes, and database errors are not seen
        /// by the caller.
        /// </summary>
        public bool NotificationsEnabled
        {
            get => _notificationsEnabled;
            set
            {
                if (_notificationsEnabled == value)
                    return;
                
                CheckNotifications(value);
                _notificationsEnabled = value;

                OnPropertyChanged();
            }

        }

        /// <summary>
        /// Muting is stored as a DbSocialMutedGroup row keyed by the group identifier. Enabling
        /// deletes the row if present and muting inserts it if absent, so repeating the same value
        /// changes nothing. The whole method is skipped when the data source or Parameter is null.
        /// </summary>
        private async void CheckNotifications(bool value)
        {
            if (_sqlDataSource != null && Parameter != null)
            {
                var entry =
                    await _sqlDataSource.Connection.FindAsync<DbSocialMutedGroup>(
                        x => x.Id.Equals(Parameter.Identifier)); 
                
                if (value)
                {
                    if (_initialized)
                        AnalyticsCore.SendEvent(AnalyticsScreenName, "NotificationsEnabled");
                    
                    // we want notifications: if present => remove
                    if (entry != null)
                        await _sqlDataSource.Connection.DeleteAsync(entry);
                }
                else
                {
                    if (_initialized)
                        AnalyticsCore.SendEvent(AnalyticsScreenName, "NotificationsMuted");
                    
                    // we want mute: if not present => add
                    if (entry == null)
                    {
                        entry = new DbSocialMutedGroup()
                        {
                            Id = Parameter.Identifier
                        };
                        await _sqlDataSource.Connection.InsertAsync(entry);
                    }
                }
            }
        }

        private ICommand _joinCommand;
        
        public ICommand JoinCommand
        {
            get => _joinCommand;
            set
            {
                if (Equals(_joinCommand, value))
                    return;
                
                _joinCommand = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// SettingsEnabled is turned off for the duration of the request. Only RefreshJoinLeave,
        /// which runs on success, turns it back on. An authentication failure goes to the shared
        /// handler, and any other failure shows a generic error and sends a failure event.
        /// </summary>
        private async void HandleJoinCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "JoinTapped");
            SettingsEnabled = false;

            try
            {
                await _socialRepository.JoinGroup(Parameter.Identifier.ToString(), _socialIdentifier);
                // The shared SocialGroup instance is updated locally, so RefreshJoinLeave can
                // recompute visibility without reloading the group.
                Parameter.UserIsMember = true;
                RefreshJoinLeave();

                // Sent with BaseViewModel as the sender type. A subscriber must use that same
                // sender type and the message name "GroupRefresh" to receive it.
                MessagingCenter.Instance.Send<BaseViewModel>(this, "GroupRefresh");
            }
            catch (CalvetroAuthenticationException exception)
            {
                await Utilities.HandleAuthenticationException(exception);
            }
            catch (Exception _)
            {
                await Utilities.ShowMessage(Translator.Translate("4467", "Error"),
                    Translator.TranslateToDo("Unable to Join group"));
                AnalyticsCore.SendEvent(AnalyticsScreenName, "UserJoinedGroupWithFailure");
            }
        }
        
        private ICommand _leaveCommand;
        
        public ICommand LeaveCommand
        {
            get => _leaveCommand;
            set
            {
                if (Equals(_leaveCommand, value))
                    return;
                
                _leaveCommand = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Mirrors HandleJoinCommand: it disables settings, calls LeaveGroup, marks the user as not
        /// a member on success and broadcasts the same refresh message.
        /// </summary>
        private async void HandleLeaveCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "LeaveTapped");
            SettingsEnabled = false;
            
            try
            {
                await _socialRepository.LeaveGroup(Parameter.Identifier.ToString(), _socialIdentifier);
                Parameter.UserIsMember = false;
                RefreshJoinLeave();
                
                MessagingCenter.Instance.Send<BaseViewModel>(this, "GroupRefresh");
            }
            catch (CalvetroAuthenticationException exception)
            {
                await Utilities.HandleAuthenticationException(exception);
            }
            catch (Exception _)
            {
                await Utilities.ShowMessage(Translator.Translate("4467", "Error"),
                    Translator.TranslateToDo("Unable to Leave group"));
                AnalyticsCore.SendEvent(AnalyticsScreenName, "UserLeftGroupWithFailure");
            }
        }
        
        public ICommand RefreshCommand { get; }
        
        /// <summary>
        /// Pull-to-refresh reloads members using the IsRefreshing indicator instead of IsLoading.
        /// </summary>
        private void HandleRefreshCommand()
        {
            GetMemberData(refreshing:true);
        }
        
        public ICommand TapCommand { get; }
        
        /// <summary>
        /// Opens the member as an entity of type "Resource", identified by the tapped cell's ResId.
        /// </summary>
        private async void HandleTapCommand(GroupMemberCellModel cell)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "MemberTapped");

            await _navigationService.NavigateToEntity("Resource", cell.ResId);
        }

        
        
        /// <summary>
        /// Creates the empty Members collection up front, so GetMemberData can clear and fill it
        /// without a null check.
        /// </summary>
        public GroupInfoViewModel(INavigationService navigationService, ISocialRepository socialRepository, IApplicationInfo applicationInfo, ISqlDataSource sqlDataSource)
        {
            _navigationService = navigationService;
            _socialRepository = socialRepository;
            _applicationInfo = applicationInfo;
            _sqlDataSource = sqlDataSource;
            
            AnalyticsScreenName = "GroupInfo";

            Members = new ObservableCollection<GroupingCollection<GroupMemberCellModel>>();
            
            RefreshCommand = new Command(HandleRefreshCommand);
            TapCommand = new Command<GroupMemberCellModel>(HandleTapCommand);

            JoinCommand = new Command(HandleJoinCommand);
            LeaveCommand = new Command(HandleLeaveCommand);
            
            Titlebar = new TitlebarViewModel(Translator.Translate("4637", "Info"), true, false);
        }

        /// <summary>
        /// GetMemberData is async void and is started first. It runs up to its first await and
        /// finishes independently of the rest of this method.
        /// </summary>
        protected override async void OnInitialized()
        {
            base.OnInitialized();
            GetMemberData();

            GroupTitle = Parameter.Title;
            GroupDescription = Parameter.FullDescription;

            MandatoryVisible = Parameter.IsMandatory;

            try
            {
                // Example: with no muted row, NotificationsEnabled becomes true and the setter
                // calls CheckNotifications(true), which has nothing to delete. With a row present,
                // or after a lookup failure, the value is false, which equals the initial backing
                // value, so the setter returns early and the database is not touched.
                var entry = await _sqlDataSource.Connection.FindAsync<DbSocialMutedGroup>(x => x.Id.Equals(Parameter.Identifier));
                NotificationsEnabled = (entry == null);

            }
            catch (Exception)
            {
                NotificationsEnabled = false;
            }
            
            
            // Must be set before the user can run join or leave, because both send this
            // identifier.
            _socialIdentifier = _applicationInfo.UserInfo.SocialIdentity.ToString();
                
            RefreshJoinLeave();

            // Shows the embedded default image first. The download replaces it only with a
            // non-null image.
            GroupImage = ImageSource.FromResource("TorveDor.Social.Assets.default_group.png", GetType());
            LoadBigImage();
            _initialized = true;
        }
        
        
        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            _socialRepository.Cancel();
        }
        
        /// <summary>
        /// Requests the full-size group image unless one already reported as large. The result is
        /// assigned on the main thread because the bound property updates the UI.
        /// </summary>
        private void LoadBigImage()
        {
            if (!_bigLoaded)
            {
                ImageLoader.LoadImage(Parameter.ImageSource + "/?fullsize=true", (image, isLarge) =>
                {
                    if (image == null)
                        return;
                    Device.BeginInvokeOnMainThread(()=> 
                    {
                        GroupImage = image;
                    });
                    
                    _bigLoaded = isLarge;
                });
            }
        }
        

        /// <summary>
        /// Non-members see only Join. Members of a non-mandatory group see Leave and the
        /// notification toggle. Members of a mandatory group see only the notification toggle, so
        /// they cannot leave. Settings are always re-enabled.
        /// </summary>
        private void RefreshJoinLeave()
        {
            SettingsEnabled = true;
            
            if (!Parameter.UserIsMember)
            {
                JoinVisible = true;
                LeaveVisible = false;
                NotificationsVisible = false;
            }
            else if (Parameter.UserIsMember && !Parameter.IsMandatory)
            {
                JoinVisible = false;
                LeaveVisible = true;
                NotificationsVisible = true;
            }
            else
            {
                JoinVisible = false;
                LeaveVisible = false;
                NotificationsVisible = true;
            }
            
        }

        
        /// <summary>
        /// If GetMembersForGroup throws, the error is handled here and the loading flags are still
        /// cleared. Only the flag matching the caller is raised, but both are cleared at the end.
        /// </summary>
        private async void GetMemberData(bool refreshing = false)
        {
            if (refreshing)
                IsRefreshing = true;
            else
                IsLoading = true;
            
            try
            {
                // Clearing happens before the request, so on failure the list stays empty instead
                // of showing stale members.
                Members.Clear();
                var members = await _socialRepository.GetMembersForGroup(Parameter.Identifier.ToString());
                // Example: one owner, one manager and three plain members give two sections, the
                // first with 2 cells and the second with 3. A group with only plain members gives
                // a single "Members" section.
                var owners = new GroupingCollection<GroupMemberCellModel>(Translator.Translate("42607", "ChatRoom managers & owner"));
                var rest = new GroupingCollection<GroupMemberCellModel>(Translator.Translate("6171", "Members"));
                foreach (var item in members)
                {
                    var cell = new GroupMemberCellModel(item);
                    
                    if (item.IsManager || item.IsOwner)
                        owners.Add(cell);
                    else rest.Add(cell);
                }

                if (owners.Any())
                    Members.Add(owners);
                if (rest.Any())
                    Members.Add(rest);
            }
            catch (CalvetroAuthenticationException exception)
            {
                await Utilities.HandleAuthenticationException(exception);
            }
            catch (Exception)
            {
            }
            finally
            {
                IsRefreshing = false;
                IsLoading = false;
            }
        }
    }
}
