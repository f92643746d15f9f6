/*
 * Lists an account's free fields as cell models for display. SetData picks every property whose
 * name contains FreeField (an ordinal, case-sensitive match) and keeps the order of the property
 * list. Boolean properties become check cells and all others become value cells. It runs on
 * initialization and on each refresh.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CyveTix.App.Helpers;
using CyveTix.Synergy.Controls.CellModels;
using TorveDor.Account.Accounts;
using CyveTix.Synergy.Controls.Controls.CellModels;
using CyveTix.Synergy.DataModels;

namespace TorveDor.Account.ViewModels
{
	public class AccountCardFreeFieldsViewModel : BaseAccountCardViewModel, IAccountCardFreeFieldsViewModel
	{
		public AccountCardFreeFieldsViewModel(INavigationService navigationService)
			: base(navigationService)
		{
			AnalyticsScreenName = "FreeFields";

			Titlebar?.SetTitle(Translator.Translate("13808", "Free Fields"));
		}

		#region Data Setters

		private ObservableCollection<BaseEntityCellModel> _fields;

		public ObservableCollection<BaseEntityCellModel> Fields
		{
			get { return _fields; }
			set
			{
				if (Equals(_fields, value)) { return; }
				_fields = value;
				RaisePropertyChanged(() => Fields);
			}
		}
		#endregion Data Setters

		protected override void OnInitialized()
		{
			base.OnInitialized();

			SetData();

			// Cleared only after the first build; RefreshData leaves the loading state alone.
			IsLoading = false;
		}

		private void SetData()
		{
			// A new collection on each run, so a refresh drops the earlier cells instead of adding
			// duplicates.
			Fields = new ObservableCollection<BaseEntityCellModel>();

			var freeFields = Parameter.Account.Properties.Where(p => p.Name.Contains("FreeField"));

			foreach (var field in freeFields)
			{
				if (field == null)
				{
					continue;
				}

				// Bool properties are cast to EntityProperty<bool> for the check cell; any other
				// data type gets a value cell.
				if (field.DataType == DataType.Bool)
				{
					var checkViewCellModel = new CheckViewCellModel(
						(EntityProperty<bool>)field, true);

					Fields.Add(checkViewCellModel);
				}
				else
				{
					var valueCellModel = new ValueCellModel(field, false);
					Fields.Add(valueCellModel);
				}
			}
		}

		protected override void RefreshData()
		{
			SetData();
		}
	}
}
