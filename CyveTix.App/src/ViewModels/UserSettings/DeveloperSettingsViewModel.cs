namespace CyveTix.App.ViewModels.UserSettings
{
  using System.Windows.Input;
  using DryIoc;
  using Helpers;
  using Interfaces;

  using Xamarin.Forms;
  using Command = Helpers.Command;

  /// <summary>
  /// Developer test tools: a local notification, push channel unregistration and clearing the image
  /// cache.
  /// </summary>
  public class DeveloperSettingsViewModel : SettingsViewModel, ISettingsViewModel
  {
    private string _notificationTestTitle;
    
    private string _notificationTestSubTitle;

    private string _notificationDelay;

    public DeveloperSettingsViewModel(INavigationService navigationService, DataSources.Interfaces.ISettingsDataSource settingsDataSource, Models.IApplicationInfo applicationInfo, ISecurityHandler securityHandler) : base(navigationService, settingsDataSource, applicationInfo, securityHandler)
    {
      NotificationSendCommand = new Command(HandleNotificationSendCommand);
      UnregisterPushChannelsCommand = new Command(HandleUnregisterPushChannels);
      ClearImageCacheCommand = new Command(ClearImageCache);
    }

    private async void ClearImageCache()
    {
      // Clears the cache before the message, so the confirmation only appears once the clear call
      // has returned.
      ImageLoader.Clear();
      await Utilities.ShowMessage("Image Cache Cleared!");
    }

    /// <summary>
    /// An action triggered when a user clicks "Unregister Push Channels"
    /// This action will utilize the <see cref="IPushUnregistrator"/> instances to fetch the <see cref="PushIdentifier"/> from the current application
    /// And will inform the Unregistrators that we want to unregister all registered push channels
    /// </summary>
    private async void HandleUnregisterPushChannels()
    {
      // The cast yields null when the current application is not an CalvetroApplication, and the
      // loop below then dereferences it.
      var application = Application.Current as CalvetroApplication;
      var unregistrators = IoC.Container?.ResolveMany<IPushUnregistrator>();
      // With no container or no resolved unregistrators nothing is unregistered and no message is
      // shown.
      if (unregistrators != null)
      {
        foreach (var unregistrator in unregistrators)
        {
          unregistrator.UnregisterAllHubs(application.PushIdentifier);
        }

        await Utilities.ShowMessage("Push channels unregistered!. Please login again or restart App to re-register!");
      }
    }

    /// <summary>
    /// An action triggered when a user clicks "Send Notification"
    /// </summary>
    private void HandleNotificationSendCommand()
    {
      // An empty or whitespace label is replaced by a default text, and that default is written
      // back to the bound property.
      if (string.IsNullOrWhiteSpace(NotificationTestLabel))
      {
        NotificationTestLabel = "This is a notification!";
      }

      var app = Application.Current;

      // A delay that does not parse as an integer, including null or empty, becomes 0; "5" gives
      // 5.
      int.TryParse(NotificationDelay, out var result);

      NotificationService.ShowNotificationBarOnly(NotificationTestLabel, NotificationTestSubLabel, result);
    }

    /// <summary>
    /// The label of our "Send Notification" cell
    /// </summary>
    public string NotificationTestLabel
    {
      get => _notificationTestTitle;
      set
      {
        if (string.Equals(_notificationTestTitle, value))
          return;
        _notificationTestTitle = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// The sublabel of our "Send Notification" cell
    /// </summary>
    public string NotificationTestSubLabel
    {
      get => _notificationTestSubTitle;
      set
      {
        if (string.Equals(_notificationTestSubTitle, value))
          return;
        _notificationTestSubTitle = value;
        OnPropertyChanged();
      }
    }

    public string NotificationDelay
    {
      get => _notificationDelay;
      set
      {
        if (string.Equals(_notificationDelay, value))
          return;
        _notificationDelay = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// A command that is called when a user taps the "Unregister Push Hub(s)" cell
    /// </summary>
    public ICommand UnregisterPushChannelsCommand { get; }

    /// <summary>
    /// A command that is called when a user taps the "Send Notification" cell
    /// </summary>
    public ICommand NotificationSendCommand { get; }

    public ICommand ClearImageCacheCommand { get; }
  }
}
