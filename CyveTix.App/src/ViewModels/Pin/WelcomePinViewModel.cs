/*
 * Welcome-screen variant of the PIN input view model: it hands its services to InputPinViewModel
 * and only sets the welcome background image.
 */
namespace CyveTix.App.ViewModels.Pin
{
  using Helpers;
  using Interfaces;
  using CyveTix.App.Models;
  using CyveTix.DataSources.Interfaces;

  public class WelcomePinViewModel : InputPinViewModel, IWelcomePinViewModel
  {
    public WelcomePinViewModel(ISettingsDataSource settingsDataSource, INavigationService navigationService, ICoreApplicationInfo applicationInfo) : base(navigationService, settingsDataSource, applicationInfo)
    {
      BackgroundImageName = "bg_welcome.jpg";
    }
  }
}
