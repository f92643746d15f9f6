/*
 * Holds the bindable state of a sort-option picker control: its caption, its size and alignment,
 * whether it and its icon are visible, the list of options and the selected option. Choosing a
 * non-null option copies its Description into SelectedLabel and passes the option to the delegate
 * given to the constructor. Show and Hide animate the view's scale and switch Visible and
 * ControlHeight together. StretchControl switches the control from a fixed size to filling its
 * container and hides the icon. Each setter raises a change notification only when the new value
 * differs from the stored one.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CyveTix.App.Controls.Views;
using CyveTix.App.Helpers;
using Xamarin.Forms;

namespace CyveTix.App.Controls.ViewModels
{
	public class SortingListViewModel<T> : BaseUserControl<SortingListView>
	{
		private ISortingListViewDelegate<T> _sortingDelegate;
		/// <summary>
		/// Starts at 0, so the control takes no height until Show is called, even though Visible
		/// starts true.
		/// </summary>
		private double _controlHeight;
		private string _caption;
		private string _selectedLabel;
		private bool _visible = true;
		/// <summary>
		/// The default size is 60 high by 40 wide, until StretchControl replaces both values with
		/// -1.
		/// </summary>
		private double _desiredHeight = 60;
		private double _desiredWidth = 40;
		private LayoutOptions _horizontalAlign = LayoutOptions.CenterAndExpand;
		private LayoutOptions _verticalAlign = LayoutOptions.Start;
		private bool _isEnabled = true;
		private bool _iconVisible = true;
		private bool _unfocused;
		private ObservableCollection<SortingListViewItem<T>> _sortingOptions;
		private SortingListViewItem<T> _selectedSortingOption;


		public System.IO.Stream SortIcon => SvgIconLoader.GetStream(Constants.CoreIcons.Sort);
		public double ControlHeight
		{
			get => _controlHeight;
			set
			{
				if (_controlHeight == value)
				{
					return;
				}

				_controlHeight = value;
				OnPropertyChanged();
			}
		}

		public string Caption
		{
			get => _caption;
			set
			{
				if (string.Equals(_caption, value, System.StringComparison.Ordinal))
				{
					return;
				}

				_caption = value;
				OnPropertyChanged();
			}
		}

		public string SelectedLabel
		{
			get => _selectedLabel;
			set
			{
				if (string.Equals(_selectedLabel, value, System.StringComparison.Ordinal))
				{
					return;
				}

				_selectedLabel = value;
				OnPropertyChanged();
			}
		}

		public bool Visible
		{
			get => _visible;
			set
			{
				if (_visible == value)
				{
					return;
				}

				_visible = value;
				OnPropertyChanged();
			}
		}

		public double DesiredHeight
		{
			get => _desiredHeight;
			set
			{
				if (_desiredHeight == value)
				{
					return;
				}

				_desiredHeight = value;
				OnPropertyChanged();
			}
		}
		public double DesiredWidth
		{
			get => _desiredWidth;
			set
			{
				if (_desiredWidth == value)
				{
					return;
				}

				_desiredWidth = value;
				OnPropertyChanged();
			}
		}
		public LayoutOptions HorizontalAlign
		{
			get => _horizontalAlign;
			set
			{
				if (EqualityComparer<LayoutOptions>.Default.Equals(_horizontalAlign, value))
				{
					return;
				}

				_horizontalAlign = value;
				OnPropertyChanged();
			}
		}

		public LayoutOptions VerticalAlign
		{
			get => _verticalAlign;
			set
			{
				if (EqualityComparer<LayoutOptions>.Default.Equals(_verticalAlign, value))
				{
					return;
				}

				_verticalAlign = value;
				OnPropertyChanged();
			}
		}

		public bool IsEnabled
		{
			get => _isEnabled;
			set
			{
				if (_isEnabled == value)
				{
					return;
				}

				_isEnabled = value;
				OnPropertyChanged();
			}
		}
		public bool IconVisible
		{
			get => _iconVisible;
			set
			{
				if (_iconVisible == value)
				{
					return;
				}

				_iconVisible = value;
				OnPropertyChanged();
			}
		}

		public ObservableCollection<SortingListViewItem<T>> SortingOptions
		{
			get => _sortingOptions;
			set
			{
				// This compares collection references, so assigning the same instance again raises
				// nothing; the ObservableCollection itself reports items being added or removed.
				if (Equals(_sortingOptions, value))
				{
					return;
				}

				_sortingOptions = value;
				OnPropertyChanged();
			}
		}

		public bool Unfocused
		{
			get => _unfocused;
			set
			{
				if (_unfocused == value)
				{
					return;
				}

				_unfocused = value;
				OnPropertyChanged();
			}
		}
		public SortingListViewItem<T> SelectedSortingOption
		{
			get => _selectedSortingOption;
			set
			{
				if (Equals(_selectedSortingOption, value))
				{
					return;
				}

				_selectedSortingOption = value;
				OnPropertyChanged();

				// The label and the delegate are updated only when a delegate was supplied and the
				// new option is non-null. Clearing the selection keeps the previous SelectedLabel
				// text. Without a delegate, SelectedLabel is never set from here.
				if (_sortingDelegate != null && _selectedSortingOption != null)
				{
					SelectedLabel = _selectedSortingOption.Description;
					_sortingDelegate.SortingChanged(_selectedSortingOption);
				}
			}
		}
		public SortingListViewModel(ISortingListViewDelegate<T> sortingDelegate, string caption)
		{
			Caption = caption;
			_sortingDelegate = sortingDelegate;
		}

		public void Show()
		{
			Visible = true;
			// 30 on UWP and 40 on every other platform; Hide sets it back to 0.
			ControlHeight = Device.RuntimePlatform.Equals("UWP") ? 30 : 40;
			// The animation is started but not awaited, so Show returns while the view is still
			// scaling up.
			View?.ScaleTo(1, 200, Easing.Linear);
		}

		/// <summary>
		/// Callers cannot await this async void method. Visible and ControlHeight change only after
		/// the 200 ms shrink finishes, or at once when there is no View.
		/// </summary>
		public async void Hide()
		{
			if (View != null)
			{
				await View.ScaleTo(0, 200, Easing.Linear);
			}
			Visible = false;
			ControlHeight = 0;
		}

		public void StretchControl()
		{
			HorizontalAlign = LayoutOptions.FillAndExpand;
			VerticalAlign = LayoutOptions.FillAndExpand;
			// Xamarin.Forms reads a size request of -1 as no request, so wherever these values are
			// bound to a size request the fill options decide the size.
			DesiredHeight = -1;
			DesiredWidth = -1;
			IconVisible = false;
		}
	}
}
