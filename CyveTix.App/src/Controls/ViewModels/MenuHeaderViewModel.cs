/*
 * Shows the current user's picture, name and title, read from the application info on each access.
 * Nothing is cached, so Refresh only raises change notifications to make the view read them again.
 * Every value is null while there is no current user.
 */
using System.Windows.Input;
using CyveTix.App.Controls.Views;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels.UserSettings;
using Xamarin.Forms;

namespace CyveTix.App.Controls.ViewModels
{
    /// <summary>
    /// The user's picture, name and job above the menu; tapping them opens the account popup.
    /// </summary>
    public class MenuHeaderViewModel : BaseUserControl<MenuHeaderView>, IMenuHeader
    {
        private readonly ICoreApplicationInfo _applicationInfo;
        private readonly INavigationService _navigationService;

        public MenuHeaderViewModel(ICoreApplicationInfo applicationInfo, INavigationService navigationService)
        {
            _applicationInfo = applicationInfo;
            _navigationService = navigationService;
            // The tap opens the account popup through the navigation service, which is asked for
            // it by its interface.
            UserCommand = new Command(() => _navigationService.ShowPopUp<IAccountViewModel>());
        }

        public ImageSource UserImage => _applicationInfo.CurrentUser?.Image;

        public string UserName => _applicationInfo.CurrentUser?.Name;

        public string JobDescription => _applicationInfo.CurrentUser?.Title;

        public ICommand UserCommand { get; }

        public void Refresh()
        {
            OnPropertyChanged(nameof(UserImage));
            OnPropertyChanged(nameof(UserName));
            OnPropertyChanged(nameof(JobDescription));
        }
    }
}
