/*
 * View model for a bottom drawer of buttons. Buttons are added before the drawer is shown.
 * ButtonCommand receives the tapped button's identifier, logs it to analytics, closes the popup
 * unless CloseOnButtonTap is false, and then raises ButtonTapped with that identifier.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using CyveTix.App.Models;
using CyveTix.App.ViewModels;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using Xamarin.Forms;

namespace CyveTix.App.Controls.ViewModels
{
    /// <summary>
    /// The drawer of an ActionSheet: its caption and buttons. A tap reports the button's
    /// identifier and, unless told otherwise, closes the drawer.
    /// </summary>
    public class ActionSheetViewModel : BasePopupViewModel, IActionSheetViewModel
    {
        private string _caption;

        public event Action<string> ButtonTapped;

        public ActionSheetViewModel()
        {
            AnalyticsScreenName = "ActionSheet";
            // End alignment places the drawer at the bottom of the popup.
            VerticalContentAlignment = LayoutOptions.End;
            Buttons = new ObservableCollection<ActionSheetItem>();
            ButtonCommand = new Command<string>(HandleButtonCommand);
        }

        public ObservableCollection<ActionSheetItem> Buttons { get; }

        public ICommand ButtonCommand { get; }

        public bool CloseOnButtonTap { get; set; } = true;

        public string Caption
        {
            get => _caption;
            set
            {
                _caption = value;
                Title = value;
                // A null or empty caption hides the title bar, so an untitled sheet shows only its
                // buttons.
                IsTitlebarVisible = !string.IsNullOrEmpty(value);
                OnPropertyChanged();
            }
        }

        public void AddButton(ActionSheetItem item)
        {
            Buttons.Add(item);
        }

        private async void HandleButtonCommand(string identifier)
        {
            // The event name is the fixed prefix plus the identifier; for example, identifier
            // "Delete" gives "ButtonTappedDelete".
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ButtonTapped" + identifier);
            if (CloseOnButtonTap)
            {
                // The close is awaited before ButtonTapped fires, so handlers run after the drawer
                // has closed.
                await Close(true);
            }
            ButtonTapped?.Invoke(identifier);
        }
    }
}
