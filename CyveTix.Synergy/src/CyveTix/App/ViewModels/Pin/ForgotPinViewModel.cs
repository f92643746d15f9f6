/*
 * Lets a user who forgot their PIN clear it by entering the account password again. The stored
 * credentials are read once at construction; the username is taken from them, and the web address
 * is taken from settings on initialization. On save, a matching password empties the PIN and marks
 * the app unlocked. Parameter then decides where to go: straight to the startup page when entering
 * the app, otherwise to PIN creation if the server enforces a PIN, or back to the return target.
 */
namespace CyveTix.App.ViewModels.Pin
{
  using System.Windows.Input;

  using Controls.ViewModels;
  using Helpers;
  using Interfaces;
  
  using ViewModels.BaseClasses;
  using CyveTix.DataSources.Interfaces;
  using Models;
  using CyveTix.Synergy.Interfaces;
  using Xamarin.Forms;

  public class ForgotPinViewModel : BaseViewModel, IForgotPinViewModel
  {
    private readonly INavigationService _navigationService;

    private readonly ISettingsDataSource _settingsDataSource;

    private readonly IApplicationInfo _applicationInfo;

    /// <summary>
    /// Snapshot of the credentials taken at construction; later changes to the stored credentials
    /// are not seen by this instance.
    /// </summary>
    private readonly System.Net.NetworkCredential _creds;

    private PinNavigationParameter _parameter;

    private string _password;
    
    private string _username;

    private string _url;

    private TitlebarViewModel _titlebar;

    public ForgotPinViewModel(INavigationService navigationService, ISettingsDataSource settingsDataSource, IApplicationInfo applicationInfo)
    {
      this._navigationService = navigationService;
      this._settingsDataSource = settingsDataSource;
      this._applicationInfo = applicationInfo;
      this._creds = this._settingsDataSource.Credentials;
      if (this._creds != null)
      {
        this.UserName = this._creds.UserName;           
      }

      this.SaveCommand = new Command(this.HandleSaveCommand); 
      Titlebar = new TitlebarViewModel(Translator.Translate("41663","Forgot PIN"),"");
    }

    protected override void OnInitialized()
    {
      base.OnInitialized();
      this.IsLoading = false;
      this.URL = _settingsDataSource.SynergyAddress;
    }

    /// <summary>
    /// This must be set before a successful save, because HandleSaveCommand reads PinScreenMode and
    /// ReturnToViewModel from it.
    /// </summary>
    public PinNavigationParameter Parameter
    {
      get => this._parameter;
      set
      {
        if (Equals(this._parameter, value))
        {
          return;
        }

        this._parameter = value;
        this.OnPropertyChanged();
      }
    }
    
    public string Password
    {
      get => this._password;
      set
      {
        if (string.Equals(this._password, value))
        {
          return;
        }

        this._password = value;
        this.OnPropertyChanged();
      }
    }
    
    public string UserName
    {
      get => this._username;
      set
      {
        if (string.Equals(this._username, value))
        {
          return;
        }

        this._username = value;
        this.OnPropertyChanged();
      }
    }

    public string URL
    {
      get => this._url;
      set
      {
        if (string.Equals(this._url, value))
        {
          return;
        }

        this._url = value;
        this.OnPropertyChanged();
      }
    }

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

    public string Label => $"{Translator.Translate("55374", "Fill in your password")}. {Translator.Translate("41664", "Your Pin will be cleared")}";
    public string UserLabel => Translator.Translate("8928", "Username");
    public string PasswordLabel => Translator.Translate("8436", "Password");
    public string URLLabel => Translator.Translate("24646", "Web address");
    public string ButtonLabel => Translator.Translate("41661", "Clear PIN");

    public ICommand SaveCommand { get; }

    private async void HandleSaveCommand()
    {
      // Empty or whitespace-only input is rejected before any comparison is made.
      if (string.IsNullOrWhiteSpace(this.Password))
      {
        await Utilities.ShowMessage(Translator.Translate("55374", "Fill in your password"));
      }
      else
      {
        // When no credentials are stored, a non-empty password leads to no action.
        if (this._creds != null)
        {
          // string.Equals compares ordinally, so the match is exact and case-sensitive.
          if (this._creds.Password.Equals(this.Password))
          {
            // The PIN is cleared and the app is marked unlocked before navigating, so whichever
            // page follows sees an unlocked app with no PIN.
            this._settingsDataSource.PINCode = string.Empty;
            this._applicationInfo.IsPinUnlocked = true;    
            // Entering the app replaces the page stack with the startup page. Any other mode
            // continues toward Parameter.ReturnToViewModel.
            if (Parameter.PinScreenMode == PinScreenMode.EnterApp)
            {
              this._navigationService.SetSinglePage<IStartupViewModel>();              
            }
            else
            {
              if (this._applicationInfo.ServerInfo.PinEnforced)
              {
                // When the server enforces a PIN, the user is told so and sent to create a new
                // one. The same return target is passed along, so that flow can still return
                // there.
                await Utilities.ShowMessage(Translator.Translate("41812", "Your system administrator requires you to set a PIN for this app."));
                await this._navigationService.NavigateTo<IInputPinViewModel>(new PinNavigationParameter(PinScreenMode.CreatePin, Parameter.ReturnToViewModel));                      
              }
              else
              {
                await this._navigationService.GoBackTill(Parameter.ReturnToViewModel);
              }
            }
          }
          else
          {
            await Utilities.ShowMessage(Translator.Translate("41398", "Incorrect password"));
            // A wrong password clears the field so the user types it again, and the PIN is left
            // unchanged.
            Password = string.Empty;
          }
        }
      }
    }
  }
}
