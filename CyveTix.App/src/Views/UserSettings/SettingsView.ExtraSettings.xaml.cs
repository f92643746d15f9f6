using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CyveTix.App.Constants;
using CyveTix.App.Enums;
using CyveTix.App.Extensions;
using CyveTix.App.Models.UserSettings;
using CyveTix.App.Responses.CalvetroApi;
using CyveTix.App.Services.Dialog;
using CyveTix.App.Services.Localization;
using CyveTix.App.Themes;
using CyveTix.App.ViewModels.UserSettings;
using CyveTix.App.Views.Controls;
using CyveTix.App.Views.Controls.Dialogs;
using CyveTix.App.Views.MainPage;
using CyveTix.Services.CalvetroApi;
using Rg.Plugins.Popup.Contracts;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Modal = CyveTix.App.Views.Modals.Modal;

namespace CyveTix.App.Views.UserSettings
{
	public partial class SettingsView
	{
		#region Extra Settings Methods

		/// <summary>
		/// Initialise and bind cell viewmodels to thier respective cells once they are created
		/// </summary>
		/// <param name="extraSettingsList"></param>
		private async Task InitializeExtraSettings(ObservableCollection<ExtraSettingsCell> extraSettingsList)
		{
			if (extraSettingsList != null)
			{
				// Enum.GetValues orders members by underlying value, so entry i gets the caption
				// of the i-th value in that order.
				var parentValues = Enum.GetValues(typeof(SettingsDescription)) as SettingsDescription[];

				var generalCount = parentValues?.Length;

				// translate the values


				if (generalCount > 0)
				{
					// The list needs at least as many entries as the enum has values, or the
					// indexer throws.
					for (var i = 0; i < generalCount; i++)
					{

						var setting = parentValues?[i];
						var description = setting?.GetDescription();
						var localizationTask = LocalizationSource.Default.LocalizeAsync(description);

						var translated = await WithCancellation(localizationTask, localizationCancellation);
						// On cancellation the method returns before any cell is bound, and
						// captions already set stay.
						if (localizationCancellation.IsCancellationRequested)
						{
							return;
						}

							extraSettingsList[i].Caption = translated;

					}

				}
			}


			// A null list skips binding, since its null count compares as false.
			if (CellsLayout.Cell?.Count > 0 && CellsLayout.Cell.Count == extraSettingsList?.Count)
			{
				// get the cell layouts and bind the corresponding ViewModel to the cell layout (going on the relevant order in the sections collection)
				var count = CellsLayout.Cell.Count;
				for (var i = 0; i < count; i++)
				{
					// Other cell types are skipped without shifting the index, so pairing stays
					// positional.
					var cell = CellsLayout.Cell[i] as ExtraSettingsCell;

					if (cell == null) continue;

					// don't bind context if already bound to current item
					if (cell.BindingContext == extraSettingsList?[i]) continue;

					cell.BindingContext = extraSettingsList?[i];
				}
			}

		}



		#endregion

	}
}
