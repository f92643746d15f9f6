/*
 * Lets the user choose which menu entry opens as the homepage. On initialization it builds one
 * selectable cell per navigation menu item flagged as available for the home view, selects the
 * cell that matches the stored startup view, and sizes the table from the cell count. Tapping a
 * cell moves the selection to that cell and writes its identifier back to the settings data source
 * right away.
 */
namespace CyveTix.App.ViewModels.UserSettings
{
  using System.Collections.ObjectModel;
  using System.Windows.Input;
  using Xamarin.Forms;
  using Controls.CellModels;
  using Controls.ViewModels;
  using Helpers;
  using Interfaces;
  using Models;
  using CyveTix.DataSources.Interfaces;
  using ViewModels.BaseClasses;

  public class MenuSettingsViewModel : BaseViewModel, IMenuSettingsViewModel
  {
    private SelectableCellModel _selectedHomePageCell;
    private readonly ICoreApplicationInfo _applicationInfo;
    private readonly ISettingsDataSource _settingsDataSource;
    private TitlebarViewModel _titlebar;
    private ObservableCollection<SelectableCellModel> _homePageOptions;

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

    public ObservableCollection<SelectableCellModel> HomePageOptions
    {
      get => _homePageOptions;
      set
      {
        if (Equals(_homePageOptions, value))
          return;
        _homePageOptions = value;
        OnPropertyChanged();
      }
    }

    public string HomePageDescription => Translator.TranslateToDo("Select what you want your homepage to be.");

    private double _tableHeight;
    public double TableHeight
    {
      get => _tableHeight;
      set
      {
        if (_tableHeight == value)
          return;
        _tableHeight = value;
        OnPropertyChanged();
      }
    }

    public ICommand TapCommand { get; }

    /// <summary>
    /// Keeps a single selection. The previously selected cell is deselected before the tapped one
    /// is selected and remembered, and the choice is persisted at once.
    /// </summary>
    private void HandleTapCommand(SelectableCellModel cell)
    {
      _selectedHomePageCell?.DeSelect();
      cell?.Select();
      _selectedHomePageCell = cell;
      _settingsDataSource.StartupView = cell.Identifier;
    }

    public MenuSettingsViewModel(ICoreApplicationInfo applicationInfo, ISettingsDataSource settingsDataSource)
    {
      Titlebar = new TitlebarViewModel(Translator.Translate("8799", "Settings"), Translator.Translate("22512", "Homepage"));
      _applicationInfo = applicationInfo;
      _settingsDataSource = settingsDataSource;
      TapCommand = new Command<SelectableCellModel>(HandleTapCommand);
    }
    
    /// <summary>
    /// IsLoading is cleared only after the options list has been built.
    /// </summary>
    protected override void OnInitialized()
    {
      base.OnInitialized();
      LoadHomePages();
      
      IsLoading = false;
    }

    private void LoadHomePages()
    {
      HomePageOptions = new ObservableCollection<SelectableCellModel>();
      foreach (var item in _applicationInfo.Menu)
      {
        if (item is NavigationMenuItem navigationMenuItem && navigationMenuItem.AvailableForHomeView)
        {
          var cell = new SelectableCellModel(Translator.Translate(navigationMenuItem.TermId, navigationMenuItem.Caption), navigationMenuItem.Identifier, navigationMenuItem.IconSource);
          // When no startup view is stored, the first eligible item is selected and its identifier
          // is written back. StartupView is then non-empty, so later items match only if their
          // identifier equals it. If the stored value matches no item, no cell is selected.
          if (navigationMenuItem.Identifier.Equals(_settingsDataSource.StartupView) || string.IsNullOrEmpty(_settingsDataSource.StartupView))
          {
            cell.Select();
            _selectedHomePageCell = cell;
            _settingsDataSource.StartupView = cell.Identifier;
          }

          HomePageOptions.Add(cell);
        }
      }

      // Each row gets 40 units of height, so five options give a table height of 200.
      TableHeight = 40 * HomePageOptions.Count;
    }
  }
}
