/*
 * Stores saved notifications in a SQLite table and tracks the NotificationBar views currently
 * open. Instance methods go through the shared ISqlDataSource connection. The static
 * CleanupNotifications and AddNotificationToDB take an ISQLite, act only if the named database
 * file exists, work synchronously, then close the connection and reset the async pool, so they run
 * without an engine instance. Reads return only the last day, while cleanup removes rows dated a
 * week back or older.
 */
using CyveTix.App.Controls.Views;
using CyveTix.App.Interfaces;
using CyveTix.DataSources.DatabaseModels;
using CyveTix.DataSources.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CyveTix.App.Engines
{
    public class NotificationEngine : INotificationEngine
    {

        private readonly ISqlDataSource _sqlDataSource;

        /// <summary>
        /// Cleanup deletes rows dated on or before this many days ago.
        /// </summary>
        private const int NUMDAYS_DELETE = 7;
        private const int NUMDAYS_RETURN = 1;

        /// <summary>
        /// Held only in memory and handed out as the same list object, so callers see later
        /// additions and can change it.
        /// </summary>
        private List<NotificationBar> _openNotificationBars;

        public NotificationEngine(ISqlDataSource sqlDataSource)
        {
            _sqlDataSource = sqlDataSource;
            _openNotificationBars = new List<NotificationBar>();
        }
        public async Task<List<DbSavedNotification>> GetSavedNotifications()
        {
            // Example: called at 15:00, it returns rows dated from 15:00 the previous day onward,
            // measured in local time since DateTime.Now is used.
            DateTime date = DateTime.Now.AddDays(-NUMDAYS_RETURN);
            var notifications = await _sqlDataSource.Connection.Table<DbSavedNotification>()
                .Where(n => n.Date >= date).ToListAsync();

            return notifications;
        }
        
        /// <summary>
        /// Does nothing with a null ISQLite or a missing database, and swallows any SQL error. The
        /// cutoff from SQLite's date('now','-7 day') is a UTC date at day precision.
        /// </summary>
        public static void CleanupNotifications(ISQLite sql = null)
        {
            if (sql != null && sql.DatabaseExists("Synergy.db"))
            {
                var connection = sql.GetAsyncConnection("Synergy.db");
                if (connection != null)
                {
                    try
                    {
                        // The DELETE goes through Query because only its side effect matters; the
                        // returned list is ignored.
                        connection.GetConnection().Query<DbSavedNotification>($"DELETE FROM DbSavedNotification WHERE Date <= date('now','-{NUMDAYS_DELETE} day') ");
                        connection.GetConnection().Close();
                        connection.GetConnection().Dispose();
                        // Clears sqlite-net's shared async connection pool so the connection
                        // closed above is not handed out again.
                        SQLite.SQLiteAsyncConnection.ResetPool();
                    }
                    catch (Exception ex) { }
                }
            }
        }


        /// <summary>
        /// Same delete through the engine's connection; here errors reach the caller.
        /// </summary>
        public async Task CleanupNotifications()
        {
            await _sqlDataSource.Connection.QueryAsync<DbSavedNotification>($"DELETE FROM DbSavedNotification WHERE Date <= date('now','-{NUMDAYS_DELETE} day')");
        }

        /// <summary>
        /// Updates the row whose primary key matches the notification's.
        /// </summary>
        public async Task UpdateNotification(DbSavedNotification notification)
        {
            await _sqlDataSource.Connection.UpdateAsync(notification);
        }

        /// <summary>
        /// Stamps the row with local time and inserts only when sql is non-null and the database
        /// exists; otherwise, or when the insert fails, nothing is written and the Identifier still
        /// on the new object is returned.
        /// </summary>
        public static int AddNotificationToDB(String type, String message, String subTitle, String LinkedId, ISQLite sql = null)
        {
            var notification = new DbSavedNotification();

            notification.Type = type;
            notification.Message = message;
            notification.SubTitle = subTitle;
            notification.LinkedId = LinkedId;
            notification.Date = DateTime.Now;

            if (sql != null && sql.DatabaseExists("Synergy.db"))
            {
                var connection = sql.GetAsyncConnection("Synergy.db");
                if (connection != null)
                {
                    try
                    {
                        connection.GetConnection().Insert(notification);
                        System.Diagnostics.Trace.WriteLine("Notification Engine : write notification succeeded - " + notification.Type);
                        connection.GetConnection().Close();
                        connection.GetConnection().Dispose();
                        SQLite.SQLiteAsyncConnection.ResetPool();
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Notification Engine : error during write of notification - " + notification.Type);
                    }
                }
            }

            return notification.Identifier;
        }

        /// <summary>
        /// Async counterpart through the shared connection; insert failures reach the caller.
        /// </summary>
        public async Task<int> AddNotificationToDB(String type, String message, String subTitle, String LinkedId)
        {
            var notification = new DbSavedNotification();

            notification.Type = type;
            notification.Message = message;
            notification.SubTitle = subTitle;
            notification.LinkedId = LinkedId;
            notification.Date = DateTime.Now;

            await _sqlDataSource.Connection.InsertAsync(notification);

            return notification.Identifier;
        }

        /// <summary>
        /// Deletes by primary key.
        /// </summary>
        public async Task RemoveNotificationFromDB(int identifier)
        {
            await _sqlDataSource.Connection.DeleteAsync<DbSavedNotification>(identifier);
        }

        /// <summary>
        /// sqlite-net's GetAsync throws when no row has this key rather than returning null.
        /// </summary>
        public async Task<DbSavedNotification> GetNotificationById(int identifier)
        {
            return await _sqlDataSource.Connection.GetAsync<DbSavedNotification>(identifier);
        }

        public void AddNotificationBar(NotificationBar bar)
        {
            _openNotificationBars.Add(bar);
        }

        /// <summary>
        /// List.Remove drops only the first matching bar, so a bar added twice needs two removes.
        /// </summary>
        public void RemoveNotificationBar(NotificationBar bar)
        {
            _openNotificationBars.Remove(bar);
        }

        public List<NotificationBar> GetOpenNotificationBars()
        {
            return _openNotificationBars;
        }
    }
}
