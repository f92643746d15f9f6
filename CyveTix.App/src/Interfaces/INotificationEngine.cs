/*
 * Contract for saved notifications and notification bars: saved notifications are added, loaded,
 * updated and removed through asynchronous database calls, while the open notification bars are
 * tracked in memory through synchronous calls.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveTix.App.Controls.Views;
using CyveTix.DataSources.DatabaseModels;

namespace CyveTix.App.Interfaces
{
	public interface INotificationEngine
	{
		Task<List<DbSavedNotification>> GetSavedNotifications();

		/// <summary>
		/// Returns an int, which is the identifier type that RemoveNotificationFromDB and
		/// GetNotificationById take.
		/// </summary>
		Task<int> AddNotificationToDB(string type, string message, string subTitle, string LinkedId);

		Task RemoveNotificationFromDB(int identifier);

		Task<DbSavedNotification> GetNotificationById(int identifier);

		Task CleanupNotifications();

		void AddNotificationBar(NotificationBar bar);

		void RemoveNotificationBar(NotificationBar bar);

		List<NotificationBar> GetOpenNotificationBars();

        Task UpdateNotification(DbSavedNotification r);
    }
}
