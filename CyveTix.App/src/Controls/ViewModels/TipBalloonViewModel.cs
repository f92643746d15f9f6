/*
 * Holds the bindable state of a dismissable tip balloon: its text, icon stream, icon rotation and
 * placement, alignment and margin. It also keeps an identifier that is fixed at construction.
 * DismissCommand forwards a tap to the DismissTapped event, with the view model as sender. The
 * constructor centers the balloon; the icon flags start false.
 */
using CyveTix.App.Controls.Views;
using System;
using System.Collections.Generic;
using System.IO;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using Xamarin.Forms;

namespace CyveTix.App.Controls.ViewModels
{
	public class TipBalloonViewModel : BaseUserControl<TipBalloonView>
	{
		private Thickness _margin;
		private LayoutOptions _horizontalAlign;
		private LayoutOptions _verticalAlign;
		private LayoutOptions _iconAlign;
		private bool _showIconInBottom;
		private bool _showIconInTop;
		private string _text;
		private int _iconRotation;
		private Stream _tipIcon;

		public Thickness Margin
		{
			get => _margin;
			set
			{
				if (_margin == value)
				{
					return;
				}

				_margin = value;
				OnPropertyChanged();
			}
		}
		public LayoutOptions HorizontalAlignment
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
		public LayoutOptions VerticalAlignment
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
		public LayoutOptions IconAlignment
		{
			get => _iconAlign;
			set
			{
				if (EqualityComparer<LayoutOptions>.Default.Equals(_iconAlign, value))
				{
					return;
				}

				_iconAlign = value;
				OnPropertyChanged();
			}
		}
		public bool ShowIconInBottom
		{
			get => _showIconInBottom;
			set
			{
				if (_showIconInBottom == value)
				{
					return;
				}

				_showIconInBottom = value;
				OnPropertyChanged();
			}
		}
		public bool ShowIconInTop
		{
			get => _showIconInTop;
			set
			{
				if (_showIconInTop == value)
				{
					return;
				}

				_showIconInTop = value;
				OnPropertyChanged();
			}
		}
		public string Text
		{
			get => _text;
			set
			{
				if (string.Equals(_text, value, System.StringComparison.Ordinal))
				{
					return;
				}

				_text = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Set once in the constructor; a DismissTapped handler can read it from the sender to tell
		/// which tip was dismissed.
		/// </summary>
		public string Identifier { get; }

		public int IconRotation
		{
			get => _iconRotation;
			set
			{
				if (_iconRotation == value)
				{
					return;
				}

				_iconRotation = value;
				OnPropertyChanged();
			}
		}
		public event EventHandler DismissTapped;
		public Command DismissCommand { get; }

		/// <summary>
		/// Computed on every read rather than stored, and it raises no change notification.
		/// </summary>
		public string DismissText => Translator.Translate("43929", "Got it!");

		public Stream TipIcon
		{
			get => _tipIcon;
			set
			{
				if (Equals(_tipIcon, value))
				{
					return;
				}

				_tipIcon = value;
				OnPropertyChanged();
			}
		}

		private void HandleDismissCommand()
		{
			// The event args are null, so handlers must not use them; with no subscriber the tap
			// does nothing.
			DismissTapped?.Invoke(this, null);
		}
		public TipBalloonViewModel(string identifier)
		{
			Identifier = identifier;
			// Both alignments start centered. IconAlignment, the icon flags and IconRotation keep
			// their defaults until a caller sets them.
			HorizontalAlignment = LayoutOptions.Center;
			VerticalAlignment = LayoutOptions.Center;
			// DismissCommand is get-only, so this is the only place it can be assigned.
			DismissCommand = new Command(HandleDismissCommand);
		}
	}
}
