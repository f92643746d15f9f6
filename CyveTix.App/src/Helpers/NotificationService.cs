/*
 * Static facade over a lazily resolved notification engine: it shows in-app notification bars on
 * the current page, stores notifications in the database, keeps a badge count in Preferences and
 * an unread flag in core settings, and routes taps on a saved notification to push handlers. Most
 * calls go through GetInstance, which resolves the engine once from the IoC container, or builds
 * one over a SQLite connection passed to Init. Without an engine they return null, an empty list
 * or -1, or do nothing. When a page view is open a bar is shown; otherwise the device vibrates and
 * the notification is only saved.
 */
using System;
using System.Collections.Generic;
using CyveTix.App.Controls.Views;
using CyveTix.App.Engines;
using CyveTix.App.Interfaces;
using CyveTix.App.Models.Chat;
using CyveTix.App.Views;
using CyveTix.DataSources;
using CyveTix.DataSources.DatabaseModels;
using CyveTix.DataSources.Interfaces;
using DryIoc;
using ImTools;
using Application = Xamarin.Forms.Application;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CyveTix.App.Helpers
{

    public static class NotificationService
    {
        /// <summary>
        /// Cleanup runs before the read, so the returned list reflects it; without an engine this
        /// returns null, not an empty list, so callers must check for null.
        /// </summary>
        public static async Task<List<DbSavedNotification>> GetSavedNotifications()
        {

            var notificationService = GetInstance();
            if (notificationService != null)
            {
                await notificationService.CleanupNotifications();
                return await notificationService.GetSavedNotifications();
            }
            return null;
        }

        /// <summary>
        /// Unlike GetSavedNotifications, this gives an empty list rather than null when no engine
        /// exists.
        /// </summary>
        public static List<NotificationBar> GetOpenNotificationBars()
        {
            var notificationService = GetInstance();
            if (notificationService != null) return notificationService.GetOpenNotificationBars();
            return new List<NotificationBar>();
        }

        public static bool HasUnreadNotifications()
        {
            // Comparing with true turns a missing container or unresolved settings into false.
            return IoC.Container?.Resolve<ICoreSettings>(IfUnresolved.ReturnDefault)?.HasUnreadNotifications == true;
        }

        public static void SetHasUnreadNotifications(bool value)
        {
            // Does nothing when the settings cannot be resolved.
            var settings = IoC.Container?.Resolve<ICoreSettings>(IfUnresolved.ReturnDefault);
            if (settings != null) settings.HasUnreadNotifications = value;
        }
        
        public static void CleanupNotifications()
        {
        }

        /// <summary>
        /// Saves notification only in DB
        /// </summary>
        /// <param name="message"></param>
        /// <param name="subTitle"></param>
        /// <param name="sql"></param>
        public static int SaveNotificationToDB(string message, string subTitle, string type, string LinkedId, ISQLite sql = null)
        {
            // This overload bypasses GetInstance and works on the given connection through
            // NotificationEngine's static methods; without a connection it returns -1 and leaves
            // the badge alone.
            if (sql != null)
            {
                NotificationEngine.CleanupNotifications(sql);
                IncreaseBadgeCount();
                return NotificationEngine.AddNotificationToDB(type, message, subTitle, LinkedId, sql);
            }

            return -1;
        }

        /// <summary>
        /// Saves the notification using the notification engine. Updates badge count.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="subTitle"></param>
        /// <param name="type"></param>
        /// <param name="LinkedId"></param>
        public static async Task<int> SaveNotificationToDB(string message, string subTitle, string type, string LinkedId)
        {
            var notificationService = GetInstance();
            if (notificationService != null)
            {
                // The unread flag is set only when an engine exists, unlike
                // ShowAndSaveNotification, which sets it first.
                SetHasUnreadNotifications(true);
                await notificationService.CleanupNotifications();
                IncreaseBadgeCount();
                return await notificationService.AddNotificationToDB(type, message, subTitle, LinkedId);
            }
            return -1;
        }

        public static void ShowNotificationBarOnly(string message, string subTitle = "", int identifier = 0, int delayInMilliseconds = 0, bool noAutoClose = false, int timeOutInSeconds = 7, string type = "")
        {
            ShowNotificationBarInternal(message, subTitle, type, type, identifier, delayInMilliseconds, noAutoClose, timeOutInSeconds);
        }

        /// <summary>
        /// Fire-and-forget: the bar gets the database id of the saved row, so tapping it can look
        /// that row up; the refresh message is sent only when an engine exists.
        /// </summary>
        public static async void ShowAndSaveNotification(string message, string subTitle, string type, string LinkedId, bool noAutoClose = false, int timeOutInSeconds = 7)
        {
            SetHasUnreadNotifications(true);
            var notificationService = GetInstance();
            if (notificationService != null)
            {
                // -1 is the id the bar gets when nothing is saved here;
                // NavigateFromUnreadNotification returns early for negative ids.
                var identifier = -1;
                // With no page open the bar helper saves the row itself.
                if ((Application.Current as CalvetroApplication)?.GetCurrentPageView() != null)
                {
                    IncreaseBadgeCount();
                    identifier = await notificationService.AddNotificationToDB(type, message, subTitle, LinkedId);
                }
                // In either branch the badge rises once: here before the add, or in the no-page
                // path through the async SaveNotificationToDB.
                ShowNotificationBarInternal(message, subTitle, type, LinkedId, identifier, 0, noAutoClose, timeOutInSeconds);
            }
            // Listeners refresh their notification list after the row is added, or while it is
            // being saved when no page is open.
            if (notificationService != null)
                MessagingCenter.Instance.Send<INotificationEngine>(notificationService, "NotificationCenterRefresh");
        }

        private static void IncreaseBadgeCount()
        {
            // The count starts at 0 when the key is unset; a stored 3 becomes 4.
            var count = Preferences.Get("BadgeCount", 0);

            count++;

            Preferences.Set("BadgeCount", count);

            // The message carries no count; the new value lives only in Preferences.
            Xamarin.Forms.MessagingCenter.Send(new NotificationServiceMessage(), "BadgeCountChanged");
        }

        /// <summary>
        /// Guards first creation of the engine in GetInstance.
        /// </summary>
        private static readonly object SyncRoot = new object();

        /// <summary>
        /// Volatile, so a value set under the lock is seen by threads that skip the lock.
        /// </summary>
        private static volatile INotificationEngine _instance;

        /// <summary>
        /// Once set, GetInstance never tries to resolve or build the engine again.
        /// </summary>
        static private volatile bool _triedGetInstance;

        /// <summary>
        /// Must run before any other call can reach GetInstance: once an attempt finishes with no
        /// engine, the flag is set and a later Init with a connection still returns false.
        /// </summary>
        public static bool Init(ISQLite sqLite)
        {
            return GetInstance(sqLite) != null;
        }

        public static async void UpdateNotification(DbSavedNotification r)
        {
            var notificationengine = GetInstance();
            if (notificationengine != null) await notificationengine.UpdateNotification(r);
        }

        public static async void NavigateFromUnreadNotification(int identifier)
        {
            if (identifier < 0) return;

            var notificationengine = GetInstance();

            if (notificationengine != null)
            {
                try
                {
                    // Any exception from the lookup, or from reading the row, is swallowed along
                    // with handler errors.
                    var savedNotification = await notificationengine.GetNotificationById(identifier);

                    var type = savedNotification.Type;
                    var linkedId = savedNotification.LinkedId;

                    // Handlers are asked in the order they resolve; the first one whose
                    // NavigateFromBanner returns true ends the search.
                    var handlers = IoC.Container.ResolveMany<IPushHandler>();
                    if (handlers != null)
                        try
                        {
                            foreach (var handler in handlers)
                            {
                                if (handler.NavigateFromBanner(type, linkedId))
                                    return;
                            }

                        }
                        catch (Exception e)
                        {
                            //ignore
                        }

                }
                catch (Exception e)
                {
                    //ignore
                }


            }
        }

        private static async void ShowNotificationBarInternal(string message, string subTitle, string type, string LinkedId, int identifier, int delayInMilliseconds, bool noAutoClose, int timeOutInSeconds)
        {
            // Read once here and read again on dismissal, since the visible page may have changed
            // by then.
            var currentPage = (Application.Current as CalvetroApplication)?.GetCurrentPageView();

            //Als de ontvangen Notificatie een Chat notificatie is, ga dan na of deze notificatie getoond moet worden, dan wel genegeerd
            if (type.Equals("chat"))
            {
                // Every chat notification broadcasts "pushreceived" before the show decision, with
                // LinkedId parsed as the chat room's Guid, so chat notifications need a Guid
                // string there.
                Xamarin.Forms.MessagingCenter.Instance.Send<object, ChatRoom>(new object(), "pushreceived", new ChatRoom() { Id = Guid.Parse(LinkedId) });

                //Als de huidige viewpagina de ChatCardView is, dan de chat-handler laten bepalen of de notificatie getoond wordt
                var viewpage = currentPage != null && currentPage.CurrentView.GetType().Name.Equals("ChatCardView");
                if (viewpage)
                {
                    // When the chat card is the visible view, the handler named "Chat" decides;
                    // false ends the method without showing or saving anything.
                    var chatHandler = IoC.Container.ResolveMany<IPushHandler>().FirstOrDefault(p => p.Name.Equals("Chat"));


                    if (!chatHandler.ShouldShowBanner(LinkedId)) return;
                }

            }

            //Als er een huidige pagina is dan direct een notificatiebalk tonen, anders trillen en opslaan
            if (currentPage != null)
            {
                var notificationService = GetInstance();
                if (notificationService != null)
                {
                    var view = new NotificationBar(
                        message,
                        subTitle,
                        type,
                        LinkedId,
                        identifier,
                        noAutoClose,
                        timeOutInSeconds
                    );
                    // Dismissal removes the bar from the page and from the engine's open list.
                    view.Dismissed += (sender, dismissedByUser) =>
                    {
                        try
                        {
                            currentPage = (Application.Current as CalvetroApplication).GetCurrentPageView();
                            currentPage.RemoveNotification(view);
                            notificationService.RemoveNotificationBar(view);
                        }
                        catch (Exception e)
                        {
                            //ignore
                        }
                    };

                    // The bar is registered and shown only after the delay; 0 gives no wait.
                    await Task.Delay(delayInMilliseconds);
                    notificationService.AddNotificationBar(view);
                    currentPage?.ShowNotification(view);
                }
            }
            else
            {
                try
                {
                    // Errors from vibrating are ignored so the save below still runs.
                    Vibration.Vibrate();
                }
                catch (Exception e)
                {
                    //ignore
                }

                // The async overload also sets the unread flag and raises the badge.
                await SaveNotificationToDB(message, subTitle, type, LinkedId);
            }
        }

        private static INotificationEngine GetInstance(ISQLite platformSql = null)
        {
            // The outer check avoids the lock on later calls; the inner one stops two threads that
            // both passed it from creating two engines.
            if (_instance == null && !_triedGetInstance)
            {
                lock (SyncRoot)
                {
                    if (_instance == null)
                    {

                        try
                        {
                            _instance = IoC.Container?.Resolve<INotificationEngine>(IfUnresolved.ReturnDefault);
                            // The fallback engine is built only when a platform connection was
                            // passed in.
                            if (_instance == null && platformSql != null) _instance = new NotificationEngine(new SqlDataSource(IoC.Container?.Resolve<ICoreSettings>(IfUnresolved.ReturnDefault), platformSql));
                            // Set even when both attempts left the engine null; if resolution
                            // threw, it stays false and the next call tries again.
                            _triedGetInstance = true;
                        }
                        catch (Exception e)
                        {
                            //ignore
                        }


                    }
                }
            }

            return _instance;
        }
    }

    /// <summary>
    /// Empty marker type used as the MessagingCenter sender for badge-change messages.
    /// </summary>
    public class NotificationServiceMessage
    {
        public NotificationServiceMessage()
        {
        }
    }
}
