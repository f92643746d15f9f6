/*
 * Shows either a job's history or its related jobs as a list grouped by day relative to today. On
 * initialization the view model reads Parameter.IsRelated to choose the title, analytics screen
 * name and local-mode tip. It then sets the connection status and loads data. GetData fetches
 * items through the work repository, and UpdateList rebuilds HistoryList into day groups. Each
 * cell's Tapped event returns through HandleTap, which opens the main card only when internet
 * access is available. Pull-to-refresh runs the same load again.
 */
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.Helpers;
using CyveTix.Helpers.Collections;
using CyveTix.DataSources.Interfaces;
using CyveTix.Synergy.DataSources;
using CyveTix.Synergy.Interfaces;
using Calvetro.FieldService.Constants;
using Calvetro.FieldService.Controls.CellModels;
using Calvetro.FieldService.Controls.ViewModels;
using Calvetro.FieldService.DataModels;
using Calvetro.FieldService.Models;
using Calvetro.FieldService.Repositories;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Calvetro.FieldService.ViewModels
{
	public class HistoryViewModel : BaseFieldServiceViewModel, IHistoryViewModel
	{
		private readonly IWorkRepository _workRepository;
		private readonly ISettingsDataSource _settingsDataSource;
		private readonly ISettings _settings;
		private readonly IApplicationInfo _applicationInfo;
		private readonly INavigationService _navigationService;
		private bool _online;
		private ObservableCollection<GroupingCollection<ToDoCellModel>> historyList;
		private string pageTitle;
		private ConnectionTitlebarViewModel titlebar;
		private HistoryParameter parameter;
		private bool isRefreshing;
		private ICommand refreshCommand;
		private ICommand nextCommand;
		private ICommand tapCommand;

		/// <summary>
		/// PageTitle is still unset here, so the title bar starts with a null title until
		/// OnInitialized assigns Titlebar.Title.
		/// </summary>
		public HistoryViewModel(
            IWorkRepository workRepository, 
            INavigationService navigationService, 
            ISettings settings, 
            ISettingsDataSource settingsDataSource, 
            IApplicationInfo applicationInfo)
		{
			_settingsDataSource = settingsDataSource;
			_settings = settings;
			_applicationInfo = applicationInfo;
			_workRepository = workRepository;
			_navigationService = navigationService;
			Titlebar = new ConnectionTitlebarViewModel(PageTitle, "", true);
			HistoryList = new ObservableCollection<GroupingCollection<ToDoCellModel>>();
			NextCommand = new Command(HandleNext);
			RefreshCommand = new Command(HandleRefresh);
		}

		/// <summary>
		/// Parameter must be assigned before this runs: it and its MainCard are dereferenced here
		/// and in GetData without null checks.
		/// </summary>
		protected override async void OnInitialized()
		{
			if (Parameter.IsRelated)
            {
				AnalyticsScreenName = "RelatedJobsList";
				Titlebar.Title = Translator.Translate("40850", "Related jobs");
				// The tip is skipped in online mode or when its key is already listed in TipsRead.
				if (!_online && !_settingsDataSource.TipsRead.Contains(FieldServiceTooltips.RelatedJobsInLocalMode))
				{
					ShowTip(FieldServiceTooltips.RelatedJobsInLocalMode, Translator.Translate("43969", "When working locally, the Related jobs are always retrieved online. Please be sure to have an internet connection"), LayoutOptions.Center, LayoutOptions.Center, new Thickness(16), TipHelper.TipDirection.Up);
				}
			}
			else
			{
				AnalyticsScreenName = "HistoryList";
				Titlebar.Title = Translator.Translate("10703", "History");
				if (!_online && !_settingsDataSource.TipsRead.Contains(FieldServiceTooltips.HistoryInLocalMode))
                {
					ShowTip(FieldServiceTooltips.HistoryInLocalMode, Translator.Translate("43968", "When working locally, the History list is always retrieved online. Please be sure to have an internet connection."), LayoutOptions.Center, LayoutOptions.Center, new Thickness(16), TipHelper.TipDirection.Up);
				}
			}
			base.OnInitialized();
			HandleReachability();
			await GetData();
		}

		/// <summary>
		/// _online is the inverse of the "FieldServiceLocal" setting, while the title bar status
		/// follows the device's actual network access, independent of that setting.
		/// </summary>
		protected override void HandleReachability()
		{
			base.HandleReachability();
			_online = !_settings.GetBoolValue("FieldServiceLocal");

			// Every NetworkAccess value other than Internet, including partial or local-only
			// access, shows as Disconnected.
			if (Connectivity.NetworkAccess != NetworkAccess.Internet)
			{
				Titlebar.SetStatus(ConnectionStatus.Disconnected);
			}
			else
			{
				Titlebar.SetStatus(ConnectionStatus.Connected);
			}
		}

		public ObservableCollection<GroupingCollection<ToDoCellModel>> HistoryList
		{
			get => historyList;
			set
			{
				// PropertyChanged is raised only when a different collection instance is assigned;
				// UpdateList mutates this instance in place instead.
				if (Equals(historyList, value)) return;
				historyList = value;
				OnPropertyChanged();
			}
		}

		public string PageTitle
		{
			get => pageTitle;
			set
			{
				if (string.Equals(pageTitle, value, StringComparison.Ordinal)) return;
				pageTitle = value;
				OnPropertyChanged();
			}
		}

		public ConnectionTitlebarViewModel Titlebar
		{
			get => titlebar;
			set
			{
				if (Equals(titlebar, value)) return;
				titlebar = value;
				OnPropertyChanged();
			}
		}

		public string NoResultsLabel
        {
            get
            {
				return Translator.Translate("14278", "Nothing found");
            }

        }
		
		public HistoryParameter Parameter
		{
			get => parameter;
			set
			{
				if (EqualityComparer<HistoryParameter>.Default.Equals(parameter, value)) return;
				parameter = value;
				OnPropertyChanged();
			}
		}

		public bool IsRefreshing
		{
			get => isRefreshing;
			set
			{
				if (isRefreshing == value) return;
				isRefreshing = value;
				OnPropertyChanged();
			}
		}

		public ICommand RefreshCommand
		{
			get => refreshCommand;
			set
			{
				if (Equals(refreshCommand, value)) return;
				refreshCommand = value;
				OnPropertyChanged();
			}
		}

		public ICommand NextCommand
		{
			get => nextCommand;
			set
			{
				if (Equals(nextCommand, value)) return;
				nextCommand = value;
				OnPropertyChanged();
			}
		}

		public ICommand TapCommand
		{
			get => tapCommand;
			set
			{
				if (Equals(tapCommand, value)) return;
				tapCommand = value;
				OnPropertyChanged();
			}
		}

		private void HandleNext()
		{
		}

		/// <summary>
		/// Reloads through the same path as initialization; GetData clears IsRefreshing when it
		/// finishes.
		/// </summary>
		private async void HandleRefresh()
		{
			await GetData();
		}

		/// <summary>
		/// A null item is ignored. Navigation requires internet because the main card is opened
		/// with ForceOnline set.
		/// </summary>
		private void HandleTap(ToDoItem cell)
		{
			if (cell != null)
			{
				AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");
				if (Connectivity.NetworkAccess == NetworkAccess.Internet)
				{
                    _navigationService.NavigateTo<IMainCardViewModel>(new MainCardParameter { Item = cell, ForceOnline = true, IsHistoryOrRelatedJob = true });
				}
				else
				{
					NotificationService.ShowNotificationBarOnly(Translator.Translate("4467", "Error"), Translator.Translate("42072", "You don't have an internet connection"));
				}
			}}

		/// <summary>
		/// Both branches key the query on the main card's job detail ID. Related jobs also use the
		/// configuration address, and history uses the configuration header.
		/// </summary>
		private async Task<bool> GetData()
		{
			var synchronizeResult = true;
			RepositoryResult<IEnumerable<ToDoItem>> repositoryResult = null;
			if(Parameter.IsRelated)
            {
				repositoryResult = await _workRepository.GetRelatedJobs(Parameter.MainCard.ConfigurationAddressID, Parameter.MainCard.JobDetailID);
            }
            else
            {
				// Guid.Parse throws a FormatException if ConfigurationHeaderID is not a valid GUID
				// string.
				repositoryResult = await _workRepository.GetHistoryList(Guid.Parse(Parameter.MainCard.ConfigurationHeaderID), Parameter.MainCard.JobDetailID);
			}
			UpdateList(repositoryResult);
			IsLoading = false;
			IsRefreshing = false;
			return synchronizeResult;
		}

		/// <summary>
		/// The list is cleared and rebuilt. Groups appear in the order their day label is first
		/// met, so items dated yesterday, today, then a week ago give the groups Yesterday, Today,
		/// Older.
		/// </summary>
		private void UpdateList(RepositoryResult<IEnumerable<ToDoItem>> result)
		{
			HistoryList.Clear();

			// When Data is null, the list stays empty and NoDataFound becomes true.
			if (result.Data != null)
			{
				foreach (var rsp in result.Data)
				{
					var day = "";
					var isFutureOrOlder = false;
					if (rsp.StartDate.Date.Equals(DateTime.Today.Date))
					{
						day = Translator.Translate("8182", "Today");
					}
					else if (rsp.StartDate.Date.Equals(DateTime.Today.Date.AddDays(1)))
					{
						day = Translator.Translate("17919", "Tomorrow");
					}
					else if (rsp.StartDate.Date.Equals(DateTime.Today.Date.AddDays(-1)))
					{
						day = Translator.Translate("17866", "Yesterday");
					}
					else
					{
						// The exact-day cases are already handled, so this splits the rest. A
						// start three days ago is Older, and one two days ahead is Future.
						if (rsp.StartDate < DateTime.Today.Date)
						{
							day = Translator.Translate("40848", "Older");
							isFutureOrOlder = true;
						}
						else
						{
							day = Translator.Translate("40968", "Future");
							isFutureOrOlder = true;
						}
					}

					// Groups are matched on translated header text, so two labels that translate
					// to the same string would share one group.
					var header = HistoryList.Where(e => e.GroupHeader.Equals(day)).FirstOrDefault();
					if (header == null)
					{
						header = new GroupingCollection<ToDoCellModel>(day) { GroupHeader = day };
						HistoryList.Add(header);
					}

					// isFutureOrOlder is true only for the Older and Future groups, and the item
					// type follows the mode.
					var todoCellModel = new ToDoCellModel(rsp, false, true, isFutureOrOlder, Parameter.IsRelated ? ItemType.Related : ItemType.History);
					todoCellModel.Tapped += Cell_Tapped;
					header.Add(todoCellModel);
				}
			}

			// NoDataFound becomes true only when no group was created.
			NoDataFound = !HistoryList.Any();
		}

		private void Cell_Tapped(object sender, ToDoItem e)
		{
			HandleTap(e);
		}
	}
}
