/*
 * Registers the request module's services, view models and views with the dependency container,
 * and supplies two handlers. One starts request creation from shared attachments, and the other
 * handles push notifications for requests. Register maps interfaces to implementations, pairs view
 * models with plain or popup views, and adds entity loaders keyed by entity name.
 * RequestOpenInHandler turns the first attachment into prefill data for the request type list.
 * RequestPushHandler reads its on/off flag from the request settings data source and gates push
 * features on the server version. It records user and company ids at registration and turns
 * "request" payloads into startup navigation; its static helpers look up request types in the
 * local Synergy.db.
 */
using System.IO;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels;
using CyveTix.Synergy.Interfaces;
using TorveDor.Request.DataSources;
using TorveDor.Request.Handlers;
using TorveDor.Request.Repositories;
using TorveDor.Request.HourEntry.Helpers;
using TorveDor.Request.HourEntry.Repositories;
using TorveDor.Request.HourEntry.ViewModels;
using TorveDor.Request.HourEntry.Views;
using TorveDor.Request.HourEntry.Controls.ViewModels;
using TorveDor.Request.HourEntry.Controls.Views;
using TorveDor.Request.Settings;
using TorveDor.Request.ViewModels;
using TorveDor.Request.Views;
using System.Collections.Generic;
using CyveTix.App.Models;
using System;
using CyveTix.DataSources.Interfaces;
using System.Threading.Tasks;
using TorveDor.Request.Helpers;
using CyveTix.DataSources.DatabaseModels;
using Constants = TorveDor.Request.Constants;
using System.Linq;
using SQLite;
using TorveDor.Request.Controls.ViewModels;
using TorveDor.Request.Controls.Views;

namespace TorveDor.Request
{
    public static class RequestModule
    {
        /// <summary>
        /// Each call binds an interface to an implementation; the view model calls also bind the
        /// view shown for it, with the popup variants registering popup views.
        /// </summary>
        public static void Register(IDependencyRegistrator registrator)
        {
            registrator.Register<IRequestSettingsDataSource, RequestSettingsDataSource>();
            registrator.Register<ICalendarCache, CalendarCache>();

            registrator.Register<ICalendarRepository, CalendarRepository>();
            registrator.Register<IRequestEmployeeRepository, RequestEmployeeRepository>();
            registrator.Register<IRequestRepository, RequestRepository>();

            registrator.RegisterViewModel<IRequestListViewModel, RequestListViewModel, RequestListView>();
            registrator.RegisterPopupViewModel<IOtherPeopleListViewModel, OtherPeopleListViewModel, OtherPeopleListView>();

            registrator.RegisterPopupViewModel<IOtherActionsViewModel, OtherActionsViewModel, OtherActionsView>();
            registrator.RegisterViewModel<IRemarkEditorViewModel, RemarkEditorViewModel, RemarkEditorView>();
            registrator.RegisterViewModel<IFullRemarkEditorViewModel, FullRemarkEditorViewModel, FullRemarkEditorView>();
            registrator.RegisterPopupViewModel<IAttachmentEditorViewModel, AttachmentEditorViewModel, AttachmentEditorView>();
                
            registrator.RegisterPopupViewModel<ISelectEmployeeListViewModel, SelectEmployeeListViewModel, SelectEmployeeListView>();

            registrator.RegisterViewModel<IInboxViewModel, InboxViewModel, InboxView>();
            registrator.RegisterViewModel<IRequestTypeListViewModel, RequestTypeListViewModel, RequestTypeListView>();
            // The push-mode type list reuses RequestTypeListView, so both type list view models
            // share one view.
            registrator.RegisterViewModel<IPushRequestTypeListViewModel, PushRequestTypeListViewModel, RequestTypeListView>();

            registrator.RegisterViewModel<IChatAddRequestViewModel, ChatAddRequestViewModel, ChatAddRequestView>();

            registrator.RegisterPopupViewModel<ISignRequestViewModel, SignRequestViewModel, SignRequestView>();

            registrator.RegisterViewModel<ICalendarViewModel, CalendarCardViewModel, CalendarCardView>();

            registrator.RegisterViewModel<IRequestPushSettingsViewModel, RequestPushSettingsViewModel, RequestPushSettingsView>();

            registrator.Register<IOpenInHandler, RequestOpenInHandler>();

            // The same loader type is registered under two keys, so the "Request" and
            // "Appointment" entity names both resolve to BaseRequestLoader; the key must match the
            // entity name used when navigating.
            registrator.Register<IEntityLoader<Guid>, BaseRequestLoader>(serviceKey: "Request");
            registrator.Register<IEntityLoader<Guid>, BaseRequestLoader>(serviceKey: "Appointment");

            registrator.Register<IChatEntityHandler, RequestChatHandler>();

            registrator.RegisterPopupViewModel<IRequestTypeFilterBrowserViewModel, RequestTypeFilterBrowserViewModel, RequestTypeFilterBrowserView>();

            registrator.RegisterViewModel<ICapacityListViewModel, CapacityListViewModel, CapacityListView>();
            registrator.RegisterViewModel<IWeekListViewModel, WeekListViewModel, WeekListView>();
            registrator.RegisterViewModel<IOverdueListViewModel, OverdueListViewModel, OverdueListView>();

            registrator.RegisterViewModel<INewHPRSelectionListViewModel, NewHPRSelectionListViewModel, NewHPRSelectionListView>();
            registrator.RegisterViewModel<IAddCapacityViewModel, AddCapacityViewModel, AddCapacityView>();

            registrator.RegisterViewModel<IProjectHourEditCardViewModel, ProjectHourEditCardViewModel, ProjectHourEditCardView>();
            registrator.Register<IHourEntryRepository, HourEntryRepository>();

            registrator.RegisterViewModel<IHourEntryMiniCardViewModel, HourEntryMiniCardViewModel, HourEntryMiniCardView>();

            registrator.RegisterPopupViewModel<IDurationPickerViewModel, DurationPickerViewModel, DurationPickerView>();

            // Hour entries get their own loader under the "HourEntry" key.
            registrator.Register<IEntityLoader<Guid>, HourEntryRequestLoader>(serviceKey: "HourEntry");

        }

    }

    /// <summary>
    /// An "open in" target named "Request" that starts a new request, shown only where the
    /// "EditRequest" entity can be navigated to.
    /// </summary>
    public class RequestOpenInHandler : IOpenInHandler
    {
        private readonly INavigationService _navigationService;

        public RequestOpenInHandler(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public string Identifier => "Request";

        public string Title => Translator.Translate("43802", "Create a request");

        public Stream Icon => SvgIconLoader.GetStream(GetType(), TorveDor.Request.Constants.RequestIcons.Request);

        /// <summary>
        /// Checked through the static NavigationService rather than the injected instance, and
        /// evaluated on each read.
        /// </summary>
        public bool IsAvailable => NavigationService.CanNavigateToEntity("EditRequest");

        /// <summary>
        /// Only the first attachment is forwarded. An empty list gives a one-item prefill list
        /// holding the default value, not an empty list.
        /// </summary>
        public void OpenAttachments(List<AttachmentData> attachments)
        {
            var prefillData = new List<object> { attachments.FirstOrDefault() };

            var navigation = ((CalvetroApplication)Xamarin.Forms.Application.Current).NavigationPage.Navigation;

            // Normal mode with the prefill data. BackTo is read from the navigation service before
            // navigating, so it names the page that was previous at that moment.
            var requestTypesListParemeter = new RequestTypeListParameter
            {
                Mode = RequestTypeListMode.Normal,
                PrefillData = prefillData,
                BackTo = _navigationService.GetPreviousPage(),
            };

            _navigationService?.NavigateTo<IRequestTypeListViewModel>(requestTypesListParemeter);
        }
    }

    /// <summary>
    /// Push handler for request notifications. The settings flag, the server version and the
    /// payload keys "type", "id" and "requesttype" decide what it does.
    /// </summary>
    public class RequestPushHandler : IPushHandler
    {
        protected readonly IApplicationInfo ApplicationInfo;

        private readonly IRequestSettingsDataSource _settingsDataSource;
        private readonly ISqlDataSource _sqlDataSource;

        /// <summary>
        /// Filled by Registration only while notifications are enabled; otherwise they keep their
        /// earlier values, which start as null.
        /// </summary>
        protected string UserId;
        protected string CompanyId;

        protected bool Blocked;

        public RequestPushHandler(IApplicationInfo applicationInfo, IRequestSettingsDataSource settingsDataSource, ISqlDataSource sqlDataSource)
        {
            _settingsDataSource = settingsDataSource;
            _sqlDataSource = sqlDataSource;

            ApplicationInfo = applicationInfo;
        }

        /// <summary>
        /// Read from the settings data source on every access, so EnableNotifications takes effect
        /// at once.
        /// </summary>
        public bool IsNotificationsEnabled => _settingsDataSource.RequestNotificationsEnabled;
        public string NotificationsTitle => Translator.Translate("224", "Workflow");

        public Stream Icon => SvgIconLoader.GetStream(typeof(Constants.RequestIcons), Constants.RequestIcons.Inbox);

        public Type SettingsViewModelType => typeof(IRequestPushSettingsViewModel);

        /// <summary>
        /// Version gates: for example, server version 255 passes the basic push check (253 or
        /// higher) but not the advanced one, which needs 260 or higher and can be overridden.
        /// </summary>
        public bool IsPushEnabled => ApplicationInfo.ServerInfo.ServerVersion >= 253;

        public virtual bool IsAdvancedPushEnabled => ApplicationInfo.ServerInfo.ServerVersion >= 260;

        public bool ShowAsToggleInSettings => false;

        public string Name => "Request";

        /// <summary>
        /// The identifier, hub path and key are not used here. The work runs on the thread pool and
        /// the result is true whether or not notifications are enabled.
        /// </summary>
        public virtual async Task<bool> Registration(object pushIdentifier, string hubPath, string hubSharedAccessKey)
        {
            return await Task.Run(() =>
            {
                if (IsNotificationsEnabled)
                {
                    if (ApplicationInfo?.UserInfo != null)
                    {
                        UserId = ApplicationInfo.UserInfo.ResourceId.ToString();
                    }
                    if (ApplicationInfo?.ServerInfo != null)
                    {
                        // The company GUID is taken as a string and upper-cased with the invariant
                        // culture.
                        CompanyId = ApplicationInfo.ServerInfo.CompanyGuid.ToUpperInvariant();
                    }
                }
                return true;
            });
        }
        /// <summary>
        /// Accepts only a string dictionary whose "type" is exactly "request", compared
        /// case-sensitively, and whose "id" is non-empty. For example, type "request" with a GUID
        /// id yields navigation to that request, while type "Request" yields null. A non-GUID id
        /// makes the Guid constructor throw.
        /// </summary>
        public virtual StartupNavigation ProcessPush(object pushData)
        {
            if (pushData is Dictionary<string, string> data && data.ContainsKey("type") && data["type"].Equals("request") && data.ContainsKey("id") && !string.IsNullOrEmpty(data["id"]))
            {
                return new StartupNavigation("Request", new Guid(data["id"]));
            }
            return null;
        }

        /// <summary>
        /// Writes the same setting that IsNotificationsEnabled reads.
        /// </summary>
        public void EnableNotifications(bool enable)
        {
            _settingsDataSource.RequestNotificationsEnabled = enable;
        }

        #region helper methods

        /// <summary>
        /// True when the DBRequestType table, named after the class through nameof, has at least
        /// one row with Blocked set. A missing database, a null connection, no matching rows or any
        /// exception give false.
        /// </summary>
        protected static async Task<bool> HasBlockedPush(ISQLite sql)
        {
            if (sql.DatabaseExists("Synergy.db"))
            {
                var con = sql.GetAsyncConnection("Synergy.db");
                try
                {
                    if (con != null)
                    {
                        var requestTypes = await con.QueryAsync<DBRequestType>($"SELECT * FROM {nameof(DBRequestType)} WHERE {nameof(DBRequestType.Blocked)} = ?", true);

                        if (requestTypes.Count > 0)
                        {
                            return true;
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
            return false;
        }

        /// <summary>
        /// The returned value starts true and covers every message whose type is not "request",
        /// compared case-insensitively. A request message turns it false, and it becomes true again
        /// only when its "requesttype" is found as a DBRequestType key. For example, a message with
        /// no "type" key gives true, and type "REQUEST" with no "requesttype" gives false.
        /// </summary>
        protected static bool IsPushBlocked(IDictionary<string, string> message, ISQLite sql)
        {
            var notBlocked = true;

            if (message.ContainsKey("type"))
            {
                var type = message["type"];

                if ("request".Equals(type, StringComparison.OrdinalIgnoreCase))
                {
                    notBlocked = false;

                    if (message.ContainsKey("requesttype"))
                    {
                        var requesttype = message["requesttype"];

                        // A blank request type or a missing Synergy.db leaves the result false.
                        if (!string.IsNullOrWhiteSpace(requesttype) && "request".Equals(type, StringComparison.OrdinalIgnoreCase) && sql.DatabaseExists("Synergy.db"))
                        {
                            var cnn = sql.GetAsyncConnection("Synergy.db");

                            if (cnn != null)
                            {
                                try
                                {
                                    var connection = cnn.GetConnection();

                                    // Find looks the row up by primary key on the synchronous
                                    // connection underneath the async one.
                                    var requestType = connection.Find<DBRequestType>(requesttype);

                                    if (requestType != null)
                                    {
                                        notBlocked = true;
                                    }

                                    #region Close connection

                                    // The connection came from the async connection pool, so after
                                    // closing it the pool is reset and later async connections to
                                    // the database are opened anew. If the lookup throws, the
                                    // exception is swallowed and the result keeps its current
                                    // value.
                                    connection.Close();
                                    connection.Dispose();

                                    SQLiteAsyncConnection.ResetPool();

                                    #endregion
                                }
                                catch (Exception)
                                {

                                }
                            }
                        }
                    }
                }
            }

            return notBlocked;
        }

        #endregion

        /// <summary>
        /// Returns true for type "request" even when navigation to the entity is not allowed, so
        /// the banner counts as handled either way. The navigation service is resolved from the
        /// container at call time, and linkedId must parse as a Guid.
        /// </summary>
        public bool NavigateFromBanner(string type, string linkedId)
        {
            if (type.Equals("request"))
            {
                var navigationService = IoC.Container.Resolve<INavigationService>();

                if (NavigationService.CanNavigateToEntity("Request"))
                {
                    navigationService.NavigateToEntity<Guid>("Request", new Guid(linkedId));
                }

                return true;
            }
            return false;
        }

        public virtual void Unregister(string hubPath, string hubSharedAccessKey)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Banners are shown for every id.
        /// </summary>
        public bool ShouldShowBanner(string id)
        {
            return true;
        }
    }
}
