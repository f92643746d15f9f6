/*
 * Builds a two-column grid of monitor cells from MonitorItems and routes taps on those cells.
 * Subclasses set MonitorItems and then call BuildCard, which drops hidden items and items that
 * need a newer server version, places the rest row by row, and on tablets selects the first cell.
 * A tap fills the item's Parameters through GetParametersForMonitor. Phones then navigate to the
 * item's view model type, while tablets move the highlight and pass the item to
 * HandleMonitorTapCommandForTablet.
 */
using CyveTix.Models;
using CyveTix.App.Constants;
using CyveTix.App.Controls.CellModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Synergy.Interfaces;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using Xamarin.Forms;

namespace CyveTix.Synergy.ViewModels
{
  public abstract class BaseCardViewModel : BaseViewModel
  {
    /// <summary>
    /// The cell currently highlighted on tablets; it stays null until the first selection.
    /// </summary>
    private MonitorCell _selectedMonitor;

    protected INavigationService _navigationService;
    protected IApplicationInfo _applicationInfo;

    /// <summary>
    /// Invoked on tablets after the selection highlight has moved.
    /// </summary>
    protected abstract void HandleMonitorTapCommandForTablet(MonitorItem item);

    protected abstract Dictionary<string, object> GetParametersForMonitor(MonitorItem item);

    private ObservableCollection<CardSocialActionButton> mActionButtons;

    public ObservableCollection<CardSocialActionButton> ActionButtons
    {
      get
      {
        return mActionButtons;
      }
      set
      {
        if (object.Equals(ActionButtons, value))
          return;
        mActionButtons = value;
        RaisePropertyChanged("ActionButtons");
      }
    }

    private double mActionButtonSize;

    public double ActionButtonSize
    {
      get
      {
        return mActionButtonSize;
      }
      set
      {
        if (mActionButtonSize == value)
          return;
        mActionButtonSize = value;
        RaisePropertyChanged("ActionButtonSize");
      }
    }

    private int mActionIconSize;

    public int ActionIconSize
    {
      get
      {
        return mActionIconSize;
      }
      set
      {
        if (mActionIconSize == value)
          return;
        mActionIconSize = value;
        RaisePropertyChanged("ActionIconSize");
      }
    }

    private List<MonitorItem> mMonitorItems;

    public List<MonitorItem> MonitorItems
    {
      get
      {
        return mMonitorItems;
      }
      set
      {
        if (object.Equals(MonitorItems, value))
          return;
        mMonitorItems = value;
        RaisePropertyChanged("MonitorItems");
      }
    }

    public Stream ChevronRightIcon
    {
      get
      {
        return SvgIconLoader.GetStream(CoreIcons.ChevronRight);
      }
    }

    private ObservableCollection<MonitorCell> mMonitorCells;

    public ObservableCollection<MonitorCell> MonitorCells
    {
      get
      {
        return mMonitorCells;
      }
      set
      {
        if (object.Equals(MonitorCells, value))
          return;
        mMonitorCells = value;
        RaisePropertyChanged("MonitorCells");
      }
    }

    protected BaseCardViewModel(
        INavigationService navigationService,
        IApplicationInfo applicationInfo)
    {
      _applicationInfo = applicationInfo;
      _navigationService = navigationService;

      // Taps from the view go through the overload that also sends an analytics event.
      MonitorTapCommand = new Command<MonitorCell>(HandleMonitorTapCommand);
    }

    public ICommand MonitorTapCommand { get; }

    /// <summary>
    /// MonitorItems must already be set, because CreateMonitor reads it. When navigateToFirstOnLoad
    /// is false, tablets start with no cell selected.
    /// </summary>
    protected void BuildCard(bool navigateToFirstOnLoad = true)
    {
      ActionButtons = new ObservableCollection<CardSocialActionButton>();

      CreateMonitor();

      if (Device.Idiom == TargetIdiom.Tablet)
      {
        if (navigateToFirstOnLoad)
        {
          if (MonitorCells?.Count > 0)
          {
            // Passing true skips the tap analytics event for this automatic selection.
            HandleMonitorTapCommand(MonitorCells[0], true);
            _selectedMonitor = MonitorCells[0];
            _selectedMonitor.SetSelected(true);
          }
        }
      }
    }

    private void HandleMonitorTapCommand(MonitorCell cell)
    {
      HandleMonitorTapCommand(cell, false);
    }

    private async void HandleMonitorTapCommand(MonitorCell cell, bool skipAnalytics)
    {
      // The event name is built from the item's ScreenName, so a ScreenName of "Alarms" sends
      // "MonitorAlarmsTapped".
      if (!skipAnalytics)
        Analytics.SendEvent(AnalyticsScreenName, "Monitor" + cell.Item.ScreenName + "Tapped");

      // Parameters are recomputed on every tap, so they reflect the subclass state at that moment.
      cell.Item.Parameters = GetParametersForMonitor(cell.Item);

      var viewModelType = cell.Item.ViewModelType;
      if (Device.Idiom != TargetIdiom.Tablet)
      {
        await _navigationService.NavigateTo(viewModelType, cell.Item, null, true);
      }
      else
      {
        // The previous cell is cleared before the new one is marked, so only one cell stays
        // highlighted, including when the same cell is tapped again.
        _selectedMonitor?.SetSelected(false);
        _selectedMonitor = cell;
        _selectedMonitor?.SetSelected(true);
        HandleMonitorTapCommandForTablet(cell.Item);
      }
    }

    /// <summary>
    /// Phones assume a width of 360 and tablets use the page width. Each button gets an equal share
    /// minus 30, capped at 60, so on a phone 4 items give 60, and 3 items give 90, which is capped
    /// to 60.
    /// </summary>
    protected void DeterminateActionButtonSize(int numberItems)
    {
      double width = 360;
      if (Device.Idiom.Equals(TargetIdiom.Tablet))
      {
        width = _page.Width;
      }
      ActionButtonSize = width / numberItems - 30;
      if (ActionButtonSize > 60)
      {
        ActionButtonSize = 60;
      }
      ActionIconSize = (int)Application.Current.Resources["SmallIconSize"];
    }

    /// <summary>
    /// Column alternates between 0 and 1, and row grows after every second visible cell, so the
    /// third visible cell lands at row 1, column 0. Skipped items take no slot.
    /// </summary>
    private void CreateMonitor()
    {
      MonitorCells = new ObservableCollection<MonitorCell>();
      int row = 0;
      int column = 0;
      if (MonitorItems != null)
      {
        foreach (MonitorItem item in MonitorItems)
        {
          if (!item.IsHidden)
          {
            // An item with no minimum version is always kept; otherwise the server version must be
            // at least that minimum.
            if (item.MinimumServerVersion.HasValue && !(_applicationInfo.ServerInfo.ServerVersion >= item.MinimumServerVersion.Value))
              continue;

            MonitorCells.Add(new MonitorCell(item, row, column));
            column++;
            if (column > 1)
            {
              column = 0;
              row++;
            }
          }
        }
      }
    }
  }
}
