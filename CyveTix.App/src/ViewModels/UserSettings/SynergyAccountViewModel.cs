/*
 * Backs the account settings card: it shows the signed-in user, handles logging out and toggles
 * the demo environment. The constructor copies connection settings and any stored credentials from
 * the settings data source into inherited properties. OnInitialized then fills the title, subtitle
 * and picture when user info exists. Logging out first asks for confirmation, then resets the
 * database, image cache, stored settings and application info before setting the welcome view as
 * the navigation page. Switching demo on persists the flag at once and, after confirmation, clears
 * cached user and server data before awaiting ChangeUrl; cancelling reverts the flag.
 */
namespace CyveTix.App.ViewModels.UserSettings
{
  using System;
  using System.IO;
  using System.Windows.Input;
  using Controls.ViewModels;
  using DataSources.Interfaces;
  using Helpers;
  using Interfaces;
  using Models;
  using Repositories.Interfaces;
  using ViewModels.BaseClasses;
  using WelcomeFlow;
  using Constants;
  using Xamarin.Forms;
  using Command = Helpers.Command;
  
  public class SynergyAccountViewModel : SynergyAccountBase, ISynergyAccountViewModel
  {
    private ISecurityHandler _securityHandler;
    private TitlebarViewModel _titlebar;

    public SynergyAccountViewModel(INavigationService navigationService, ISettingsDataSource settingsDataSource, ISynergyConnection synergyConnection, ISystemInfoRepository systemInfoRepository, IApplicationInfo applicationInfo, ISecurityHandler securityHandler, IDeveloperSettingsDataSource developerSettings) : base(navigationService, settingsDataSource, synergyConnection, systemInfoRepository, applicationInfo, developerSettings)
    {
      AnalyticsScreenName = "CalvetroAccountCard";

      SynergyAddress = SettingsDataSource.SynergyAddress;
      Authority = SettingsDataSource.Authority;
      ClientID = SettingsDataSource.ClientId;
      WaadResource = SettingsDataSource.WaadResource;
      IsAuthZero = SettingsDataSource.IsAuthZero;
      var creds = SettingsDataSource.Credentials;
      // Username and Password are only assigned when credentials are stored.
      if (creds != null)
      {
        Username = creds.UserName;
        Password = creds.Password;
      }

      // This assigns the field, not IsDemo, so loading the stored flag sends no analytics event
      // and opens no restart dialog.
      _isDemo = SettingsDataSource.UseDemo;

      SaveCommand = new Command(HandleSaveCommand);
      Titlebar = new TitlebarViewModel(Translator.Translate("8799", "Settings"), Translator.Translate("290","Login"));
      LogOutCommand = new Command(HandleLogoutCommand);
      _securityHandler = securityHandler;
    }

    public Stream QRIcon => SvgIconLoader.GetStream(CoreIcons.QRCode);

    public Stream DemoIcon => SvgIconLoader.GetStream(CoreIcons.Demo);

    public TitlebarViewModel Titlebar
    {
      get => _titlebar;
      set
      {
        if (Equals(_titlebar, value))
          return;
        _titlebar = value;
        OnPropertyChanged();
      }
    }
    
    /// <summary>
    /// Returns a bool that coordinates the demo button being enabled or disabled
    /// </summary>
    public bool IsAccountEnabled => !IsDemo;

    private bool _isDemo;
    /// <summary>
    /// Gets / sets if the demo is being used or not
    /// </summary>
    public bool IsDemo
    {
      get => _isDemo;
      set
      {
        // The analytics event and SetIsDemo run only on a real change.
        if (_isDemo != value)
        {
          Analytics.SendEvent(AnalyticsScreenName, "DemoTapped");
          SetIsDemo(value, true);
        }
        // These notifications are raised even when the value is unchanged, so bindings re-read the
        // switch state and both values derived from it, IsAccountEnabled and UseDemoSubLabel.
        OnPropertyChanged(nameof(IsAccountEnabled));
        OnPropertyChanged(nameof(UseDemoSubLabel));
        OnPropertyChanged(nameof(IsDemo));
      }
    }

    private string _loggedInAs;
    /// <summary>
    /// Get / Sets the logged in as text
    /// </summary>
    public string SynergyAccountTitle
    {
      get => _loggedInAs;
      set
      {
        if (string.Equals(_loggedInAs, value))
          return;
        _loggedInAs = value;
        OnPropertyChanged();
      }
    }

    private ImageSource _image;
    /// <summary>
    /// Get / Sets the employee's image
    /// </summary>
    public ImageSource SynergyAccountPicture
    {
      get => _image;
      set
      {
        if (Equals(_image, value))
          return;
        _image = value;
        OnPropertyChanged();
      }
    }

    private string _gebruiker;
    /// <summary>
    /// Get / Sets the label containing the employee's shortname
    /// </summary>
    public string SynergyAccountSubTitle
    {
      get => _gebruiker;
      set
      {
        if (string.Equals(_gebruiker, value))
          return;
        _gebruiker = value;
        OnPropertyChanged();
      }
    }
    
    public string LogOutLabel => Translator.TranslateToDo("Log out");
    public string AccountHeader => Translator.Translate("41854", "Synergy Account");
    public string SaveButtonText => Translator.Translate("24522", "Save");
    public string SynergyAddressText => Translator.Translate("37669", "Synergy URL");
    public string UsernameText => Translator.Translate("8928", "Username");
    public string PasswordText => Translator.Translate("8436", "Password");
    public string DemoHeader => Translator.TranslateToDo("Demo");
    public string DemoText => Translator.Translate("42211", "Using our Demo environment with demo account will disable your own Synergy account and PIN.Don't worry, we will not erase it! Turning this off will get you back to your own Synergy environment.");
    public string UseDemoLabel => Translator.Translate("40519", "Use Demo");
    public string UseDemoSubLabel => IsDemo ? Translator.TranslateToDo("Demo is enabled") : Translator.TranslateToDo("Demo is switched off");

    /// <summary>
    /// The base runs first. When user info exists, IsLoading is cleared only after the employee
    /// image has been awaited.
    /// </summary>
    protected override async void OnInitialized()
    {
      base.OnInitialized();

      // When ApplicationInfo or its UserInfo is null, the title, subtitle and picture stay unset.
      if (ApplicationInfo?.UserInfo != null)
      {
        SynergyAccountTitle = ApplicationInfo.UserInfo.FullName;
        SynergyAccountSubTitle = SettingsDataSource.SynergyAddress;
        SynergyAccountPicture = await ImageLoader.LoadEmployeeImageAsync(ApplicationInfo.UserInfo.ResourceId);
      }

      IsLoading = false;
    }

    public ICommand LogOutCommand { get; }

    /// <summary>
    /// Nothing changes unless the user confirms. The database reset is awaited before stored and
    /// in-memory state is cleared, and navigation happens last, after every reset step.
    /// </summary>
    private async void HandleLogoutCommand()
    {
      if (await Utilities.ShowDialog(Translator.TranslateToDo("Log out"), Translator.TranslateToDo("We will wipe all your settings and restart."), Translator.Translate("3949", "Continue"), Translator.Translate("1021", "Cancel")))
      {
        await SystemInfoRepository.ResetDatabase();
        ImageLoader.Clear();

        // An empty NetworkCredential is stored instead of null, so its user name and password are
        // empty strings and code that checks the credentials for null still gets an object.
        SettingsDataSource.Credentials = new System.Net.NetworkCredential();
        SettingsDataSource.UserInfo = null;
        SettingsDataSource.LastStartupDate = null;
        SettingsDataSource.ServerInfo = null;
        SettingsDataSource.FirstRunShown = false;
        SettingsDataSource.UseDemo = false;
        SettingsDataSource.SynergyAddress = string.Empty;
        SynergyConnection.ClearCredentials();
        SettingsDataSource.PINCode = string.Empty;
        SettingsDataSource.StartupView = string.Empty;
        ApplicationInfo.ResetData();
        ApplicationInfo.UserInfo = null;
        ApplicationInfo.ServerInfo = null;
        ApplicationInfo.HomeViewModel = null;
        ApplicationInfo.IsPinUnlocked = false;
        
        // Device security is switched off only when a handler was injected and reports that it is
        // supported.
        if (_securityHandler != null && _securityHandler.IsSupported)
        {
          _securityHandler.IsEnabled = false;
        }
        
        NavigationService.SetNavigationPage<IWelcomeViewModel>(null);
      }
    }

    /// <summary>
    /// The flag is written to the field and to settings before any dialog is shown, so a cancelled
    /// dialog has to undo both. Turning demo off skips the dialog, and so does any call with
    /// fromUserInteraction false.
    /// </summary>
    private async void SetIsDemo(bool value, bool fromUserInteraction)
    {
      _isDemo = value;
      SettingsDataSource.UseDemo = value;
      if (fromUserInteraction && _isDemo)
      {
        if (await Utilities.ShowDialog(Translator.Translate("40519", "Use Demo"), Translator.Translate("41808", "The app needs to restart in order to use the demo environment."), Translator.Translate("3949", "Continue"), Translator.Translate("1021", "Cancel")))
        {
          // Cached user, server and Synergy settings from the current environment are cleared
          // before ChangeUrl(true) is awaited. ApplicationInfo is null-checked here.
          await SystemInfoRepository.ResetDatabase();
          SettingsDataSource.LastStartupDate = null;
          SettingsDataSource.UserInfo = null;
          SettingsDataSource.ServerInfo = null;
          if (ApplicationInfo != null)
          {
            ApplicationInfo.UserInfo = null;
            ApplicationInfo.ServerInfo = null;
            ApplicationInfo.SynergySettings = null;
          }
          await ChangeUrl(true);
        }
        else
        {
          // On cancel the flag is reverted without user interaction, so no second dialog appears.
          // It bypasses the IsDemo setter, so the bound switch is refreshed here.
          SetIsDemo(false, false);
          OnPropertyChanged(nameof(IsAccountEnabled));
          OnPropertyChanged(nameof(UseDemoSubLabel));
          OnPropertyChanged(nameof(IsDemo));
        }
      }
    }
  }
}
