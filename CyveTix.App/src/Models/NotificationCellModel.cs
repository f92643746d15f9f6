/*
 * A cell model that shows one saved notification. The constructor copies the message, subtitle and
 * a formatted date into properties that raise change notifications, and keeps the source record so
 * GetNotification can return it.
 */
using System;

using CyveTix.App.Controls;
using CyveTix.App.Views.Cells;
using CyveTix.DataSources.DatabaseModels;

namespace CyveTix.App.Models
{
    public class NotificationCellModel : BaseCellModel<NotificationCellView>
    {
        private string content;
        public string Content
        {
            get => content;
            set
            {
                // Setting an equal value raises no change event, and string.Equals also handles
                // null on either side.
                if (string.Equals(content, value))
                    return;

                content = value;
                OnPropertyChanged(nameof(this.Content));
            }
        }

        private string subTitle;
        public string SubTitle
        {
            get => subTitle;
            set
            {
                if (string.Equals(subTitle, value))
                    return;

                subTitle = value;
                OnPropertyChanged(nameof(this.SubTitle));
            }
        }

        private string date;
        public string Date
        {
            get => date;
            set
            {
                if (string.Equals(date, value))
                    return;

                date = value;
                OnPropertyChanged(nameof(this.Date));
            }
        }

        /// <summary>
        /// The notification must not be null, because its members are read immediately.
        /// </summary>
        public NotificationCellModel(DbSavedNotification notification)
        {
            Content = notification.Message;
            SubTitle = notification.SubTitle;
            // Date and time use the current culture's short patterns, joined by one space. Later
            // changes to the record's date are not reflected here.
            Date = notification.Date.ToShortDateString() + " " + notification.Date.ToShortTimeString();
            // This is assigned after the properties are set, so change events raised during
            // construction see it as null.
            _notification = notification;
        }

        private DbSavedNotification _notification;
        public DbSavedNotification GetNotification()
        {
            return _notification;
        }
    }
}
