/*
 * Lists the hour entries for one survey's project and account, and lets the user open them or add
 * new ones. Entries are loaded for a window from eight days before today to six days after.
 * Loading, tapping and adding all read Parameter, so it is expected to be set before the view
 * initializes. The first load with a non-null result may jump straight to today's entry and then
 * mark the list for a reload on the next appearance. The add flow prefills a new hour entry from
 * Parameter and then opens a card, shows a popup or shows a message, depending on two settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Controls.CellModels;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using TorveDor.Request.HourEntry.Repositories;
using TorveDor.Request.HourEntry.ViewModels;
using TorveDor.Survey.Controls.CellModels;
using Xamarin.Forms;

namespace TorveDor.Survey.ViewModels
{
    public class SurveyHourEntryViewModel : BaseViewModel, ISurveyHourEntryViewModel, IHourEntryMiniCardViewModel
    {
        #region Fields

        private readonly INavigationService _navigationService;
        private readonly Repositories.ISurveyRepository _surveyRepository;
        private readonly IHourEntryRepository _hourEntryRepository;
        private readonly CyveTix.Synergy.Interfaces.IApplicationInfo _appInfo;
        /// <summary>
        /// Set when the list should be reloaded the next time the view appears, and consumed by
        /// OnViewIsAppearing.
        /// </summary>
        private bool _needsRefresh;
        private CyveTix.App.Controls.ViewModels.TitlebarViewModel _titlebar;
        private bool _isRefreshing;
        private ObservableCollection<SurveyHourEntryCellModel> _hourEntryList;
        private RoundButtonViewModel _addButton;
        private HourEntryViewParameter _parameter;
        /// <summary>
        /// Starts true so that only the first load returning a non-null result may auto-open
        /// today's entry. GetData clears it before searching, so later loads never auto-open, even
        /// when that first search found nothing.
        /// </summary>
        private bool _openIfFoundCalvetroMatch = true;

        #endregion

        #region CTor

        public SurveyHourEntryViewModel(INavigationService navigationService, Repositories.ISurveyRepository surveyRepository, IHourEntryRepository hourEntryRepository, CyveTix.Synergy.Interfaces.IApplicationInfo applicationInfo)
        {
            _navigationService = navigationService;
            _surveyRepository = surveyRepository;
            _hourEntryRepository = hourEntryRepository;
            _appInfo = applicationInfo;
            SurveyHourEntryList = new ObservableCollection<SurveyHourEntryCellModel>();

            AnalyticsScreenName = "SurveyHourEntryList";
            TapCommand = new Command<SurveyHourEntryCellModel>(HandleTapCommand);
            RefreshCommand = new Command(HandleRefreshCommand);

            Titlebar = new TitlebarViewModel(Translator.Translate("27459", "Hour entries"));
            AddCommand = new Command(HandleAddCommand);
            // AddHourEntry uses this button's IsDoingAction flag as a guard, so a second add
            // cannot start while one is in progress.
            AddButton = new RoundButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Plus)) { Command = AddCommand };
        }

        private void UpdateValues(Controls.Cells.CellModels.BaseSurveyCellModel obj)
        {
            _needsRefresh = true;
        }
        #endregion

        #region Events

        /// <inheritdoc />
        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Passes false, so the list is not cleared first; it is still empty at this point.
            GetData(false);
        }

        protected override void OnViewIsAppearing(object sender, EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);

            // GetData is async void and returns at its first await, so the flag is cleared while
            // the reload is still running.
            if (_needsRefresh)
            {
                GetData(true);
                _needsRefresh = false;
            }
        }

        protected override void OnViewIsDisappearing(object sender, EventArgs e)
        {
            // Stops pending survey repository work when the user leaves the view.
            _surveyRepository.Cancel();

            base.OnViewIsDisappearing(sender, e);
        }

        /// <inheritdoc />
        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();

            // Also cancels the survey repository when the user cancels loading from the base view
            // model.
            _surveyRepository.Cancel();
        }
        #endregion

        #region Properties

        public TitlebarViewModel Titlebar
        {
            get => _titlebar;
            set => Set(ref _titlebar, value);
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => Set(ref _isRefreshing, value);
        }

        public ObservableCollection<SurveyHourEntryCellModel> SurveyHourEntryList
        {
            get => _hourEntryList;
            set => Set(ref _hourEntryList, value);
        }

        public RoundButtonViewModel AddButton
        {
            get => _addButton;
            set => Set(ref _addButton, value);
        }
        #endregion

        #region Commands

        /// <inheritdoc />
        public ICommand TapCommand { get; }

        public ICommand AddCommand { get; }

        /// <inheritdoc />
        public ICommand NextPageCommand { get; }

        public HourEntryViewParameter Parameter
        {
            get => _parameter;
            set => Set(ref _parameter, value);
        }

        private async void HandleTapCommand(SurveyHourEntryCellModel cell)
        {
            // _itemTapped blocks repeated taps while navigation is awaited. It is reset afterwards
            // even when navigation throws, because the catch swallows the exception.
            if (cell != null && !_itemTapped)
            {
                _itemTapped = true;
                AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");

                try
                {
                    // BackTo is forwarded so that the mini card returns to the same place this
                    // list would.
                    await _navigationService.NavigateTo<IHourEntryMiniCardViewModel>(new HourEntryMiniCardParameter { RequestId = cell.Item.RequestID, BackTo = Parameter.BackTo });
                }
                catch
                {
                }
                _itemTapped = false;
            }
        }

        private void HandleAddCommand()
        {
            AddHourEntry(DateTime.Today);
        }

        private async void AddHourEntry(DateTime? startDate)
        {
            // Returns at once while an earlier add has not yet released the button.
            if (AddButton.IsDoingAction)
                return;

            AddButton.IsDoingAction = true;

            // A missing setting, or one that is not an integer, counts as off.
            var useProject = _appInfo.SynergySettings["ShowProjectHours"].Value != null ? int.TryParse(_appInfo.SynergySettings["ShowProjectHours"].Value.ToString(), out int showProjectHoursValue) && showProjectHoursValue == 1 : false;
            var useNonProject = _appInfo.SynergySettings["ShowNonProjectHours"].Value != null ? int.TryParse(_appInfo.SynergySettings["ShowNonProjectHours"].Value.ToString(), out int showNonProjectHoursValue) && showNonProjectHoursValue == 1 : false;

            // Produces text such as "Survey: <AccountName> Request (<number>)", where the request
            // number is formatted by NumberHelper.EntityNumberFromInt.
            var description = Translator.Translate("294900", "Survey") + ": " + Parameter.AccountName + " " + Translator.Translate("16", "Request") + " (" + NumberHelper.EntityNumberFromInt(Parameter.RequestNumber) + ")";

            AnalyticsCore.SendEvent(AnalyticsScreenName, "AddTapped");

            // StartDate and EndDate both receive the same date, which is today when the add button
            // triggers this. The account is sent as an entity value together with its display
            // name.
            var prefill = new List<object>
            {
                new Request.Models.RequestProperty<DateTime?>
                {
                    Name = "StartDate",
                    Value = startDate,
                    DataType = CyveTix.Synergy.DataModels.DataType.DateTime
                },
                new Request.Models.RequestProperty<DateTime?>
                {
                    Name = "EndDate",
                    Value = startDate,
                    DataType = CyveTix.Synergy.DataModels.DataType.DateTime
                },
                new Request.Models.RequestProperty<string>
                {
                    Name = "ProjectNumber",
                    BrowserDisplayValue = Parameter.ProjectNumber,
                    Value = Parameter.ProjectNumber,
                    DataType = CyveTix.Synergy.DataModels.DataType.String
                },
                new Request.Models.RequestProperty<Guid?>
                {
                    Name = "AccountID",
                    Value = Parameter.AccountID,
                    BrowserDisplayValue = Parameter.AccountName,
                    DataType = CyveTix.Synergy.DataModels.DataType.Entity
                },
                new Request.Models.RequestProperty<string>
                {
                    Name = "Description",
                    Value = description,
                    DataType = CyveTix.Synergy.DataModels.DataType.String
                }
            };

            // Three cases apply. With only project hours enabled, a card opens directly. With
            // non-project hours enabled (alone or with project hours), a popup lets the user
            // choose. With neither enabled, a message is shown.
            if (useProject && !useNonProject)
            {
                //single option that opens the card
                try
                {
                    // int.Parse throws when the setting holds no integer. A missing value throws
                    // on ToString. Either way the catch shows a message, releases the button and
                    // returns without the delay.
                    var useRequestType = int.Parse(_appInfo.SynergySettings["HourPlanningRequestType"].Value.ToString());
                    prefill.Add(new Request.Models.RequestProperty<int?>
                    {
                        Value = useRequestType,
                        Name = "RequestType",
                        DataType = CyveTix.Synergy.DataModels.DataType.Integer
                    });
                }
                catch
                {
                    await Utilities.ShowMessage(Translator.TranslateToDo("Request type not found"));
                    AddButton.IsDoingAction = false;
                    return;
                }

                try
                {
                    // The loader is resolved by the key "HourEntry". On a non-null result, Item1
                    // is used as the navigation target and Item2 is wrapped in a New-mode
                    // RequestNavigationParameter. A null result skips navigation and falls through
                    // to the delay.
                    var entityLoader = IoC.Container.Resolve<IEntityLoader<Guid>>("HourEntry");
                    var entity = await entityLoader.LoadNewEntityCard(prefill, "HourEntry");

                    if (entity != null)
                    {
                        var parameter = new Request.ViewModels.RequestNavigationParameter(entity.Item2, Request.ViewModels.CardMode.New);
                        parameter.BackTo = Parameter.BackTo;

                        await _navigationService.NavigateTo(entity.Item1, parameter);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while loading or navigating is shown as its message, and the
                    // button is released immediately.
                    await Utilities.ShowMessage(ex.Message);
                    AddButton.IsDoingAction = false;
                    return;
                }
            }
            else if (useProject || useNonProject)
            {
                //multiple options to choose from
                var parameters = new Request.ViewModels.RequestTypeListParameter
                {
                    PrefillData = prefill,
                    BackTo = Parameter.BackTo
                };
                // The popup is not awaited. It receives the prefill list so that the chosen
                // request type starts with the same values.
                _navigationService.ShowPopUp<INewHPRSelectionListViewModel>(parameters);
            }
            else
            {
                await Utilities.ShowMessage(Translator.Translate("42497", "The options to show project hours or non-project hours are disabled."));
            }

            // Keeps the button blocked for a further 300 ms after navigation, the popup or the
            // message before it accepts another add.
            await Task.Delay(300);
            AddButton.IsDoingAction = false;
        }

        public ICommand RefreshCommand { get; }

        private void HandleRefreshCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "RefreshCommand");
            // Passes true, so existing cells are cleared before the reload and rows are not
            // duplicated.
            GetData(true);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Any exception raised inside the try is passed to Utilities.HandleException. The code
        /// after the catch then still reports the row count and resets both loading flags.
        /// </summary>
        private async void GetData(bool refreshing)
        {
            try
            {
                if (refreshing)
                    SurveyHourEntryList.Clear();

                IsLoading = true;
                List<Request.HourEntry.Models.HourEntryListItem> result = null;

                // If today is day D, the window runs from D-8 at 23:59:59 to D+6 at 23:59:59. The
                // time of day of Now is dropped by Date before the offsets are added.
                var startDate = DateTime.Now.AddDays(-8).Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                var endDate = DateTime.Now.AddDays(6).Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                result = await _hourEntryRepository.GetSurveyHourEntries(startDate, endDate, Parameter.ProjectNumber, Parameter.AccountID);

                if (result != null && _openIfFoundCalvetroMatch)
                {
                    //open the card for existing survey hours
                    _openIfFoundCalvetroMatch = false;
                    // Takes the first entry whose StartDate is on the current day, as judged by
                    // DateHelper.IsSameDay.
                    var existing = result.FirstOrDefault(h => DateHelper.IsSameDay(h.StartDate, DateTime.Now));

                    if (existing != null)
                    {
                        await _navigationService.NavigateTo<IHourEntryMiniCardViewModel>(new HourEntryMiniCardParameter { RequestId = existing.RequestID, BackTo = Parameter.BackTo });
                        // Returning here skips the CheckNoDataFound call at the end of the method;
                        // the list is reloaded the next time this view appears.
                        _needsRefresh = true;
                        IsLoading = false;
                        IsRefreshing = false;
                        return;
                    }
                }

                if (result != null)
                {
                    foreach (var row in result)
                    {
                        var cell = new SurveyHourEntryCellModel(row);
                        // Taps raised by the cell itself are routed through Cell_CellTapped to the
                        // same handler that TapCommand uses.
                        cell.CellTapped += Cell_CellTapped;
                        SurveyHourEntryList.Add(cell);
                    }
                }
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }

            // Runs after both a normal load and a handled exception, so the no-data state always
            // reflects the current row count.
            CheckNoDataFound(SurveyHourEntryList.Count);
            IsLoading = false;
            IsRefreshing = false;
        }
        private void Cell_CellTapped(object sender, CyveTix.App.Controls.BaseCellModel e)
        {
            // The cast by as yields null for any other cell type, and HandleTapCommand ignores
            // null.
            HandleTapCommand(e as SurveyHourEntryCellModel);
        }
        #endregion
    }
}
