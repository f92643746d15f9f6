/*
 * Backs a bottom-aligned popup that shows the signed-in user's name, server name and picture, read
 * from the application info's current user when the popup initializes. It also offers a log-off
 * action, which closes the popup first and then asks the connection to log out.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources.Interfaces;

namespace CyveTix.App.ViewModels.UserSettings
{
	public class AccountViewModel : BasePopupViewModel, IAccountViewModel
	{
		private readonly IConnection _connection;
		private readonly ICoreApplicationInfo _applicationInfo;
		private ImageSource _image;
		private string _userTitle;
		private string _userSubTitle;

		public AccountViewModel(IConnection connection, ICoreApplicationInfo applicationInfo)
		{
			// Anchors the popup content to the bottom of the screen and lets a downward swipe
			// dismiss it.
			VerticalContentAlignment = LayoutOptions.End;
			CanBeClosedViaSwipeDown = true;

			_connection = connection;
			_applicationInfo = applicationInfo;

			SetTitle(Translator.Translate("290", "Login"));
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();

			UserTitle = _applicationInfo.CurrentUser.Name;
			UserSubTitle = _applicationInfo.CurrentUser.ServerName;
			UserPicture = _applicationInfo.CurrentUser.Image;
			IsLoading = false;
		}

		public string LoginHeader => Translator.Translate("41854", "Synergy Account");

		public ImageSource UserPicture
		{
			get => _image;
			set => SetProperty(ref _image, value);
		}

		public string UserTitle
		{
			get => _userTitle;
			set => SetProperty(ref _userTitle, value);
		}

		public string UserSubTitle
		{
			get => _userSubTitle;
			set => SetProperty(ref _userSubTitle, value);
		}

		public string LogOutLabel => Translator.Translate("6167", "Log off");

		/// <summary>
		/// The getter builds a new Command each time the binding reads it.
		/// </summary>
		public ICommand LogOutCommand => new Command(OnLogOutCommand);

		private async void OnLogOutCommand()
		{
			// Close runs before Logout is awaited, so the popup is already dismissed while the
			// logout is still in progress.
			Close(true);
			await _connection.Logout();
		}
	}
}
