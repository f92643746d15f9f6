/*
 * Holds the bindable state of a toggle button: an uppercased label, an optional icon and a
 * bindable command. IsSelected drives Color, taking the AccentColor app resource when selected and
 * NeutralMedium otherwise. Both constructors start the button unselected.
 */
using System.Windows.Input;
using CyveTix.App.Controls.Views;
using CyveTix.App.Helpers;
using Xamarin.Forms;

namespace CyveTix.App.Controls.ViewModels
{
	public class ToggleButtonViewModel : BaseUserControl<ToggleButtonView>
	{
		private ICommand _command;
		private Color _color;
		private bool _hasIcon;

		public string Label { get; }
		public ICommand Command
		{
			get => _command;
			set
			{
				if (Equals(_command, value))
				{
					return;
				}

				_command = value;
				OnPropertyChanged();
			}
		}
		public System.IO.Stream Icon { get; }
		public Color Color
		{
			get => _color;
			set
			{
				if (_color == value)
				{
					return;
				}

				_color = value;
				OnPropertyChanged();
			}
		}
		public bool HasIcon
		{
			get => _hasIcon;
			set
			{
				if (_hasIcon == value)
				{
					return;
				}

				_hasIcon = value;
				OnPropertyChanged();
			}
		}

		private bool _isSelected;
		public bool IsSelected
		{
			get => _isSelected;
			set
			{
				if (_isSelected == value)
				{
					return;
				}

				_isSelected = value;
				OnPropertyChanged();

				if (value)
				{
					Color = (Color) Application.Current.Resources["AccentColor"];
				}
				else
				{
					Color = (Color) Application.Current.Resources["NeutralMedium"];
				}
			}
		}

		public ToggleButtonViewModel(string label, System.IO.Stream icon)
		{
			// The label is uppercased once here; a null label throws.
			Label = label.ToUpperInvariant();
			Icon = icon;
			// HasIcon is set true even when the icon stream is null.
			HasIcon = true;
			// IsSelected already defaults to false, so this setter returns early and does not set
			// Color; the next line sets it directly.
			IsSelected = false;
			Color = (Color)Application.Current.Resources["NeutralMedium"];
		}
		
		public ToggleButtonViewModel(string label)
		{
			Label = label.ToUpperInvariant();
			HasIcon = false;
			IsSelected = false;
			Color = (Color)Application.Current.Resources["NeutralMedium"];
		}
	}
}
