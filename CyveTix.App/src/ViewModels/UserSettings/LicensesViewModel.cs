/*
 * Shows the app's license list. On initialization it takes the base collection from
 * LicenseInfo.PopulateCollection, appends entries from every ILicensesHandler registered in the
 * container whose Name is not yet present, and wraps each entry in a tappable
 * LicenseInfoCellModel. Tapping a cell that has a link sends an analytics event and opens the web
 * viewer on that URL, keeping IsLoading raised until the navigation completes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DryIoc;
using Xamarin.Forms;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.App.ViewModels.WebViewer;
using CyveTix.Helpers;

namespace CyveTix.App.ViewModels.UserSettings
{
	public class LicensesViewModel : BaseViewModel, ILicensesViewModel
	{
		private INavigationService _navigationService;
		private TitlebarViewModel _titlebar;
		private ObservableCollection<LicenseInfoCellModel> _licenses;

		public TitlebarViewModel Titlebar
		{
			get => _titlebar;
			set => SetProperty(ref _titlebar, value);
		}

		public ObservableCollection<LicenseInfoCellModel> Licenses
		{
			get => _licenses;
			set => SetProperty(ref _licenses, value);
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();

			Licenses = new ObservableCollection<LicenseInfoCellModel>();
			Titlebar = new TitlebarViewModel(Translator.Translate("42575", "Licenses"), true);

			BuildLicenses();

			IsLoading = false;
		}

		private void BuildLicenses()
		{
			var licenses = LicenseInfo.PopulateCollection();

			// Handlers are resolved from the DryIoc container at build time instead of being
			// injected through the constructor.
			var handlers = IoC.Container.ResolveMany<ILicensesHandler>(null);

			if (handlers != null)
			{
				foreach (var handler in handlers)
				{
					foreach (var item in handler.ExtendLicenses())
					{
						// Duplicates are detected by Name against the list as it grows, so a name
						// offered by two handlers is added once, from whichever handler is
						// enumerated first.
						if (!licenses.Any(x => x.Name == item.Name))
						{
							licenses.Add(item);
						}
					}
				}
			}
			
			foreach (var license in licenses)
			{
				var licenseCell = new LicenseInfoCellModel(license.Name, license.Version, license.Type, license.Link);
				// The cell's event is routed to HandleTapCommand through Cell_LicenseTapped below.
				licenseCell.LicenseTapped += Cell_LicenseTapped;
				Licenses.Add(licenseCell);
			}
		}

		private void Cell_LicenseTapped(object sender, EventArgs e)
		{
			var cell = sender as LicenseInfoCellModel;
			HandleTapCommand(cell);
		}

		private async void HandleTapCommand(LicenseInfoCellModel cell)
		{
			if (cell != null)
			{
				IsLoading = true;
				
				AnalyticsCore.SendEvent(AnalyticsScreenName, "LicenseCellTapped");

				// A cell with a null or empty Link only records the analytics event; a link that
				// is not an absolute URI makes the Uri constructor throw.
				if (!string.IsNullOrEmpty(cell.Link))
				{
					var uri = new Uri(cell.Link);
					// The Uri constructor defaults showTitle to false, so the web viewer keeps its
					// empty title even though the License text is passed.
					await _navigationService.NavigateTo<IWebViewerViewModel>(new WebViewerNavigationParameter(uri,
						Translator.TranslateToDo("License")));
				}

				IsLoading = false;
			}
		}

		public LicensesViewModel(INavigationService navigationService)
		{
			// Set here so that the tap events raised above carry Licenses as the screen name.
			AnalyticsScreenName = "Licenses";
			_navigationService = navigationService;
		}
	}
}
