/*
 * Backs a lookup field: the cell shows a short description of the property's current value, opens
 * a browser popup to pick a new value and offers a clear action. One browser view model is created
 * lazily per cell and reused. Its value-changed callback refreshes the description and is raised
 * again through this cell's OnValueChanged. Refresh takes the description from the property's
 * stored display description or, when only a raw value is present, asks the browser to look it up.
 * Clear, the tap handler and the prefetch helpers all work on the same property and browser.
 */
using System;
using System.Windows.Input;
using CyveTix.App.Controls.CellModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Synergy.Controls.Controls.CellModels;
using CyveTix.Synergy.DataModels;
using CyveTix.Synergy.Repositories;
using System.Linq;
using CyveTix.App.Constants;
using CyveTix.Synergy.Controls.ViewModels;
using Xamarin.Forms;


namespace CyveTix.Synergy.Controls.CellModels
{
	public class EntityBrowserCellModel : BaseEntityCellModel<Controls.CellViews.EntityBrowserCell>
	{
		private IEntityRepository _repository;
		private EntityBrowserViewModel _documentBrowser;
		private INavigationService _navigationService;
		/// <summary>
		/// Set while a tap is being handled, so a repeated tap during that time returns without
		/// opening a second popup.
		/// </summary>
		private bool _tapped;
		private object _id;
		private object _type;

		/// <summary>
		/// Raised by Clear with a null row, so listeners such as dependent fields can empty
		/// themselves too.
		/// </summary>
		public EventHandler OnValueCleared;

		public EntityBrowserCellModel(IEntityProperty documentProperty, 
			object type, 
			object id, 
			IEntityRepository repository, 
			INavigationService navigationService) : base(documentProperty, null)
		{
			_navigationService = navigationService;
			_repository = repository;
			_type = type;
			_id = id;
			IsEnabled = !documentProperty.HasNoRights && !documentProperty.IsReadOnly;
			// Refresh runs before the commands are assigned, and it may already create the browser
			// when the property holds only a raw value.
			Refresh();
			BrowserTappedCommand = new Command(HandleBrowserTapped);
			ClearCommand = new Command(Clear);
		}

		public ICommand ClearCommand { get; }
		
		/// <summary>
		/// Empties the property, as the clear button does; dependent fields clear each other this
		/// way.
		/// </summary>
		public void Clear()
		{
			Property.Clear();
			BrowseDescription = string.Empty;
			OnValueCleared?.Invoke(this, new ViewModels.BrowserEventArgs { Row = null });
		}

		private ICommand _BrowserTappedCommand;
		public ICommand BrowserTappedCommand
		{
			get => _BrowserTappedCommand;
			set
			{
				if (Equals(_BrowserTappedCommand, value))
					return;
				_BrowserTappedCommand = value;
				OnPropertyChanged();
			}
		}


		public void HandleBrowserTapped()
		{
			if (_tapped)
			{
				return;
			}
			
			_tapped = true;
			var vm = GetBrowser();
			vm.SetBrowserTitle(Caption);
			// Every tap reuses the same browser view model, so its search state carries over
			// between openings unless ResetSearch is called.
			_navigationService.ShowPopUp<IEntityBrowserViewModel>((BasePopupViewModel)vm, Property, true);
			_tapped = false;
			return;
		}

		protected EntityBrowserViewModel GetBrowser()
		{
			if (_documentBrowser == null)
			{
				// Built on first use from the repository, property, type and id given to the
				// constructor, and kept for the cell's lifetime.
				_documentBrowser = new EntityBrowserViewModel(_repository, Property, _type, _id);
				_documentBrowser.OnValueChanged = Value_Changed;
			}
			return _documentBrowser;
		}

		private void Value_Changed(object sender, EventArgs e)
		{
			Refresh();
			// Refresh is async and not awaited, so listeners can be notified before the
			// description has been looked up.
			OnValueChanged?.Invoke(this, e);
		}

		public System.IO.Stream BackSpaceIcon => SvgIconLoader.GetStream(CoreIcons.BackSpace);
		public System.IO.Stream BrowseIcon => SvgIconLoader.GetStream(CoreIcons.CalvetroBrowser);
		
		private string _BrowseDescription;
		public string BrowseDescription
		{
			get => _BrowseDescription;
			set
			{
				if (string.Equals(_BrowseDescription, value, StringComparison.Ordinal))
					return;
				_BrowseDescription = value;
				OnPropertyChanged();
			}
		}

		private bool _IsClearVisible;
		public bool IsClearVisible
		{
			get => _IsClearVisible;
			set
			{
				if (_IsClearVisible == value)
					return;
				_IsClearVisible = value;
				OnPropertyChanged();
			}
		}
		public virtual async void DoPrefetch()
		{
			var vm = GetBrowser();
			// The row is written as the value only when the prefetch reports exactly one row; zero
			// or several rows leave the field untouched.
			if (await vm.Prefetch() == 1)
			{
				var row = vm.BrowserList.FirstOrDefault();
				if (row != null)
					vm.SetBrowserValue(row);
			}
		}

		/// <summary>
		/// Fills an empty field when the lookup offers a single row; a value already set is kept.
		/// </summary>
		public void PresetValue()
		{
			if (Property.IsEmpty())
				DoPrefetch();
		}

		public void ResetSearch()
		{
			GetBrowser().ResetSearch();
		}

		public override async void Refresh()
		{
			if(string.IsNullOrEmpty(Caption))
				Caption = Property.Caption;
			if (!string.IsNullOrWhiteSpace(Property.BrowserDisplayDescription))
			{
				// For a description such as "A — B" only "A" is shown, trimmed, and a description
				// without the dash is shown whole.
				var resultStrings = Property.BrowserDisplayDescription.Split('—');
				BrowseDescription = resultStrings[0].Trim();
			}
			else if (!string.IsNullOrEmpty(Property.BrowserDisplayValue))
			{
				var display = await GetBrowser()
					.PrefetchByValue(Property.BrowserDisplayValue);
				// Falls back to the raw value when the lookup returns null.
				BrowseDescription = display ?? Property.BrowserDisplayValue ?? string.Empty;
			}
			// In the lookup branch this runs after the await, so the clear button can update later
			// than the caption. A disabled or mandatory field never shows it.
			IsClearVisible = IsEnabled && !IsMandatory;
		}
	}
}
