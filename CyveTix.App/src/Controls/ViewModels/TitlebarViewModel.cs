/*
 * Holds the bindable state of a screen's title bar: the title, an optional uppercased subtitle,
 * the right-hand buttons and derived layout values such as heights, font size, title margin and
 * separator visibility. The constructor builds this state through ShowHide, LeaveRoomInLeftCorner
 * and SetHugeLetters, which read app resources, the platform and the device idiom.
 * CalculateMargins works out TitleMargin from the button count and the left-corner flag. Several
 * of these helpers overwrite each other's values, so the order of calls in the constructor
 * matters.
 */
using CyveTix.App.Controls.Views;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using CyveTix.App.Helpers;
using Xamarin.Forms;

namespace CyveTix.App.Controls.ViewModels
{
	public class TitlebarViewModel : BaseUserControl<TitlebarView>
	{
		private string _title;
		private ObservableCollection<IconLabelButtonViewModel> _rightButtons;
		private int _maxLinesInTitle;
		private int _controlHeight;
		private double _subTitleHeight;
		private bool _showSeparator;
		private double _fontSize;
		private double _titleMargin;
		private string _subTitle;
		private bool _hasSubTitle;
		private Thickness _textMargin;
		private bool _leaveRoomInLeftCornerValue;
		private bool _separatorRequestedValue;

		public string Title
		{
			get => _title;
			set
			{
				if (string.Equals(_title, value, System.StringComparison.Ordinal))
				{
					return;
				}

				_title = value;
				OnPropertyChanged();
			}
		}
		public ObservableCollection<IconLabelButtonViewModel> RightButtons
		{
			get => _rightButtons;
			set
			{
				if (Equals(_rightButtons, value))
				{
					return;
				}

				_rightButtons = value;
				OnPropertyChanged();
			}
		}
		public int MaxLinesInTitle
		{
			get => _maxLinesInTitle;
			set
			{
				if (_maxLinesInTitle == value)
				{
					return;
				}

				_maxLinesInTitle = value;
				OnPropertyChanged();
			}
		}
		public int ControlHeight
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
		public double SubTitleHeight
		{
			get => _subTitleHeight;
			set
			{
				if (_subTitleHeight == value)
				{
					return;
				}

				_subTitleHeight = value;
				OnPropertyChanged();
			}
		}

		public bool ShowSeparator
		{
			get => _showSeparator;
			set
			{
				if (_showSeparator == value)
				{
					return;
				}

				_showSeparator = value;
				OnPropertyChanged();
			}
		}
		public double FontSize
		{
			get => _fontSize;
			set
			{
				if (_fontSize == value)
				{
					return;
				}

				_fontSize = value;
				OnPropertyChanged();
			}
		}
		public double TitleMargin
		{
			get => _titleMargin;
			set
			{
				if (_titleMargin == value)
				{
					return;
				}

				_titleMargin = value;
				OnPropertyChanged();
			}
		}
		public string SubTitle
		{
			get => _subTitle;
			set
			{
				if (string.Equals(_subTitle, value, System.StringComparison.Ordinal))
				{
					return;
				}

				_subTitle = value;
				OnPropertyChanged();
			}
		}
		public bool HasSubTitle
		{
			get => _hasSubTitle;
			set
			{
				if (_hasSubTitle == value)
				{
					return;
				}

				_hasSubTitle = value;
				OnPropertyChanged();
			}
		}

		public Thickness TextMargin
		{
			get => _textMargin;
			set
			{
				if (_textMargin == value)
				{
					return;
				}

				_textMargin = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// These private notifying properties hold the left-corner and separator requests that
		/// CalculateMargins and ShowHide read.
		/// </summary>
		private bool _leaveRoomInLeftCorner
		{
			get => _leaveRoomInLeftCornerValue;
			set
			{
				if (_leaveRoomInLeftCornerValue == value)
				{
					return;
				}

				_leaveRoomInLeftCornerValue = value;
				OnPropertyChanged();
			}
		}
		private bool _separatorRequested
		{
			get => _separatorRequestedValue;
			set
			{
				if (_separatorRequestedValue == value)
				{
					return;
				}

				_separatorRequestedValue = value;
				OnPropertyChanged();
			}
		}
		
		public TitlebarViewModel(string title, bool showSeparator = true, bool showHugeLetters = false)
		{
			Title = title;
			
			// This runs before _separatorRequested is stored, so ShowSeparator comes out false
			// here; it is set correctly below.
			ShowHide(true);
			// One title line on tablets and two on other idioms.
			MaxLinesInTitle = Device.Idiom == TargetIdiom.Tablet ? 1 : 2;
			// RightButtons is still null here, so CalculateMargins takes its no-buttons branch and
			// sets TitleMargin to 48.
			LeaveRoomInLeftCorner(true);
			// This must come after LeaveRoomInLeftCorner, which resets FontSize to 18; in the
			// other order huge letters would be lost.
			SetHugeLetters(showHugeLetters);
			_separatorRequested = showSeparator;

			ShowSeparator = _separatorRequested;
			RightButtons = new ObservableCollection<IconLabelButtonViewModel>();
			TextMargin = new Thickness(0);

			// On Android the text moves 8 to the right and 4 up; other platforms keep a zero
			// margin.
			if (Device.RuntimePlatform.Equals("Android"))
			{
				TextMargin = new Thickness(8, -4, 0, 0);
			}
		}

		/// <summary>
		/// Chains with a separator and normal letters, then adds the subtitle; a blank subtitle is
		/// ignored.
		/// </summary>
		public TitlebarViewModel(string title, string subTitle) : this(title)
		{
			SetSubTitle(subTitle);
		}

		public void AddRightButton(Stream icon, string caption, ICommand command)
		{
			// Unlike the overload that takes a ready view model, this one also forces the
			// left-corner flag on and, through LeaveRoomInLeftCorner, resets FontSize to 18.
			var button = new IconLabelButtonViewModel(icon, caption, false, false, false, false, false);
			button.Command = command;
			RightButtons.Add(button);
			LeaveRoomInLeftCorner(true);
		}

		public void SetHugeLetters(bool showHugeLetters)
		{
			// 32 for huge letters and 18 otherwise.
			FontSize = showHugeLetters ? 32 : 18;
		}

		public void AddRightButton(IconLabelButtonViewModel bvm)
		{
			RightButtons.Add(bvm);
			CalculateMargins();
		}

		public void SetTitle(string title)
		{
			Title = title;
		}
		
		public void ShowHide(bool show, bool alsoShowHideSubTitle=true)
		{
			// The height comes from the TitlebarHeight app resource converted to an int; hiding
			// sets it to 0.
			ControlHeight = show ? System.Convert.ToInt32(Application.Current.Resources["TitlebarHeight"]) : 0;
			// When alsoShowHideSubTitle is false, SubTitleHeight and ShowSeparator keep their
			// values and only ControlHeight changes.
			if (alsoShowHideSubTitle)
			{
				SubTitleHeight = show ? Utilities.ConvertToHeight(Application.Current.Resources["SingleCellHeight"], 48) : 0;
				// The separator shows only when the bar is shown and a separator was requested at
				// construction.
				ShowSeparator = show && _separatorRequested;
			}
		}

		public void SetSubTitle(string title)
		{
			// Null or whitespace leaves the current subtitle untouched; nothing here sets
			// HasSubTitle back to false.
			if (string.IsNullOrWhiteSpace(title))
			{
				return;
			}

			SubTitle = title.ToUpperInvariant();
			HasSubTitle = true;
		}

		public void LeaveRoomInLeftCorner(bool leaveRoom)
		{
			_leaveRoomInLeftCorner = leaveRoom;
			SetHugeLetters(false);
			CalculateMargins();
		}

		private void CalculateMargins()
		{
			// The null check is needed because the constructor calls this before RightButtons is
			// created.
			if (RightButtons != null && RightButtons.Count > 0)
			{
				// With buttons, iOS reserves 48 per button (3 buttons give 144) and other
				// platforms a flat 48. Without buttons the margin is 48 when the left-corner flag
				// is set, otherwise 16.
				TitleMargin = Device.RuntimePlatform.Equals("iOS") ? 48 * RightButtons.Count : 48;
			}
			else
			{
				TitleMargin = _leaveRoomInLeftCorner ? 48 : 16;
			}
		}
	}
}
