using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.DataSources.DatabaseModels;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CyveTix.App.ViewModels
{
    /// <summary>
    /// Lists saved notifications newest first and clears the stored badge count whenever the view
    /// appears.
    /// </summary>
    public class NotificationCenterViewModel : BaseClasses.BaseViewModel, INotificationCenterViewModel
    {
        private TitlebarViewModel _titlebar;
        private ObservableCollection<NotificationCellModel> _list;

        public TitlebarViewModel Titlebar
        {
            get => _titlebar;
            set
            {
                if (Equals(_titlebar, value))
                {
                    return;
                }

                _titlebar = value;

                OnPropertyChanged(nameof(Titlebar));
            }
        }

        public ObservableCollection<NotificationCellModel> List
        {
            get => _list;
            set
            {
                if (Equals(_list, value))
                {
                    return;
                }
                _list = value;

                OnPropertyChanged(nameof(List));
            }
        }

        public ICommand TapCommand { get; }

        private void HandleTapCommand(NotificationCellModel cell)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");
            NotificationService.NavigateFromUnreadNotification(cell.GetNotification().Identifier);
        }

        public NotificationCenterViewModel()
        {
            AnalyticsScreenName = "NotificationCenter";

            // Make sure the SQL data source can be resolved, will throw exception if not
            IoC.Container.Resolve<ISqlDataSource>();

            Titlebar = new TitlebarViewModel(Translator.TranslateToDo("Notifications"), true, true);
            TapCommand = new Command<NotificationCellModel>(HandleTapCommand);

            MessagingCenter.Subscribe<INotificationEngine>(this, "NotificationCenterRefresh", sender =>
            {
                GetData();
            }, null);
        }

        protected override void OnViewIsAppearing(object sender, System.EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);
            // The badge count is zeroed and broadcast so other views showing the badge can update.
            Preferences.Set("BadgeCount", 0);
            MessagingCenter.Send(new NotificationServiceMessage(), "BadgeCountChanged");
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            GetData();
        }

        public override void OnViewDestroyed()
        {
            base.OnViewDestroyed();
            // Unsubscribed on destroy since the subscription from the constructor would otherwise
            // keep this instance receiving refreshes.
            MessagingCenter.Unsubscribe<INotificationEngine>(this, "NotificationCenterRefresh");
        }

        private async void GetData()
        {
            IsLoading = true;
            // A fresh collection per load; a refresh during a running load replaces the list the
            // earlier call is filling.
            List = new ObservableCollection<NotificationCellModel>();

            var items = await NotificationService.GetSavedNotifications();

            foreach (var item in items)
            {
                var cell = new NotificationCellModel(item);
                // Inserting at index 0 reverses the stored order, so the last saved item is listed
                // first.
                List.Insert(0, cell);
            }

            CheckNoDataFound(List.Count);
            IsLoading = false;
        }
    }
}
