/*
 * Drives the first-run welcome screen where the user accepts the license terms. The constructor
 * checks four of its services and wires the commands. OnInitialized clears the loading flag, and
 * the accept section is made visible whenever the view appears. Orientation changes switch the
 * button stack between vertical and horizontal. Agreeing clears the demo flag and navigates to
 * credential entry, while the two links open the license agreement and the privacy statement in
 * the web viewer with a translated title.
 */
namespace CyveTix.App.ViewModels.WelcomeFlow
{
  using System;
  using System.Windows.Input;
  using Helpers;
  using Interfaces;

  using Xamarin.Forms;

  using Constants;
  using CyveTix.DataSources.Interfaces;
  using CyveTix.App.Models;
  using CyveTix.Models;
  using Repositories.Interfaces;
  using ViewModels.BaseClasses;
  using ViewModels.Pin;
  using ViewModels.WebViewer;
  using Command = Xamarin.Forms.Command;

  public class WelcomeViewModel : BaseViewModel, IWelcomeViewModel
  {
    private readonly INavigationService _navigationService;

    private readonly ISettingsDataSource _settingsDataSource;

    private readonly ISynergyConnection _synergyConnection;

    private readonly ICoreApplicationInfo _applicationInfo;

    private bool _acceptIsVisible;

    private StackOrientation _stackOrientation;

    /// <summary>
    /// Each of the four stored services throws ArgumentNullException when it is missing, so the
    /// failure shows at construction and not later inside a command handler.
    /// </summary>
    public WelcomeViewModel(INavigationService navigationService, ISettingsDataSource settingsDataSource, ISynergyConnection synergyConnection, ICoreApplicationInfo applicationInfo, IReachability reachability)
    {
      _navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
      _settingsDataSource = settingsDataSource ?? throw new ArgumentNullException(nameof(settingsDataSource));
      _synergyConnection = synergyConnection ?? throw new ArgumentNullException(nameof(synergyConnection));
      _applicationInfo = applicationInfo ?? throw new ArgumentNullException(nameof(applicationInfo));
      LoginCommand = new Command(HandleLoginCommand);
      EulaCommand = new Command(HandleEulaCommand);
      PrivacyStatementCommand = new Command(HandlePrivacyStatementCommand);
      BackgroundImageName = "bg_welcome.jpg";
    }

    protected override void OnInitialized()
    {
      base.OnInitialized();
      IsLoading = false;
    }

    /// <summary>
    /// AcceptIsVisible is set to true on every appearance. No code here sets it back to false, and
    /// the setter skips the notification when the value is already true.
    /// </summary>
    protected override void OnViewIsAppearing(object sender, EventArgs e)
    {
      base.OnViewIsAppearing(sender, e);
      AcceptIsVisible = true;
    }

    /// <summary>
    /// Portrait gives a vertical stack. Any other orientation value gives a horizontal one.
    /// </summary>
    public override void OnOrientationChanged(Orientation orientation)
    {
      if (orientation == Orientation.Portrait)
        StackOrientation = StackOrientation.Vertical;
      else
        StackOrientation = StackOrientation.Horizontal;
    }

    public bool AcceptIsVisible
    {
      get => _acceptIsVisible;
      set
      {
        if (_acceptIsVisible == value)
          return;
        _acceptIsVisible = value;
        OnPropertyChanged();
      }
    }

    public string WelcomeText => Translator.NonTranslate("Welcome");

    public string LoginButtonText => Translator.NonTranslate("Agree & Continue");

    public string EULAText => Translator.NonTranslate("End User license Agreement");

    public string PrivacyText => Translator.NonTranslate("Privacy Statement");

    public string AcceptHeader => Translator.NonTranslate("Accept Terms");

    public string AcceptText => Translator.NonTranslate("By continuing, you agree to the End User License Agreement and the Privacy Statement");

    public StackOrientation StackOrientation
    {
      get => _stackOrientation;
      set
      {
        if (_stackOrientation == value)
          return;
        _stackOrientation = value;
        OnPropertyChanged();
      }
    }

    public ICommand LoginCommand { get; }

    public async void HandleLoginCommand()
    {
      // The demo flag is cleared before navigating, so a demo choice stored earlier does not carry
      // into the credentials flow.
      _settingsDataSource.UseDemo = false;
      await _navigationService.NavigateTo<ICredentialsViewModel>();
    }

    public ICommand EulaCommand { get; }

    public void HandleEulaCommand()
    {
      // The page is loaded from the embedded asset, with a translated title for the viewer.
      _navigationService.NavigateTo<IWebViewerViewModel>(new WebViewerNavigationParameter(FileReader.LoadEula(_applicationInfo), Translator.Translate("41550", "End User License Agreement")));
    }

    public ICommand PrivacyStatementCommand { get; }

    /// <summary>
    /// This follows the same pattern as the license handler. The navigation call is not awaited, so
    /// the handler returns as soon as navigation has started.
    /// </summary>
    public void HandlePrivacyStatementCommand()
    {
      _navigationService.NavigateTo<IWebViewerViewModel>(new WebViewerNavigationParameter(FileReader.LoadPrivacyStatement(_applicationInfo), Translator.Translate("41646", "Privacy Statement")));
    }
  }
}
