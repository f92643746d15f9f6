/*
 * A popup for entering a numeric range through two decimal fields and one shared keypad. Every
 * keypad action goes to whichever field is in _focusedField, and focusing one field defocuses the
 * other, so only one of them takes input. While the view is shown it subscribes to "KeyPressed"
 * messages and passes each key to the keypad, then unsubscribes on close. Submitting passes both
 * values to Submitted and closes the popup. A close with no submit also submits, and
 * _alreadySubmitted keeps that path from firing again after an explicit submit.
 */
using System;
using CyveTix.App.Controls.CellModels;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels.BaseClasses;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CyveTix.App.ViewModels
{
	public class NumericRangeInputViewModel : BasePopupViewModel, INumericRangeInputViewModel
	{
		public Action<double, double> Submitted;
		/// <summary>
		/// Guards against a second MessagingCenter subscription if the view appears again before a
		/// close has unsubscribed.
		/// </summary>
		private bool _isListeningToKeyboard;
		/// <summary>
		/// Set by an explicit submit and reset on each appearing, so OnBeforeClose submits only
		/// when the user has not already done so.
		/// </summary>
		private bool _alreadySubmitted;
		/// <summary>
		/// Receives all keypad input. It starts as MinNumber and is switched by the fields' Focused
		/// callbacks.
		/// </summary>
		private DecimalButtonsViewModel _focusedField;
		public KeyPadViewModel KeyPad { get; }
		public DecimalButtonsViewModel MinNumber { get; }
		public DecimalButtonsViewModel MaxNumber { get; }
		public string MinLabel => Translator.Translate("5007", "From");
		public string MaxLabel => Translator.Translate("8166", "To");
		public NumericRangeInputViewModel()
		{
			KeyPad = new KeyPadViewModel();
			KeyPad.IsSubmitEnabled = true;
			KeyPad.KeyTapped = OnKeyPadKeyTapped;
			KeyPad.SubmitTapped = OnKeyPadSubmitTapped;
			KeyPad.ClearTapped = OKeyPadClearTapped;
			KeyPad.BackspaceTapped = OnKeyPadBackspaceTapped;
			KeyPad.MinusSignTapped = OnKeyPadMinusSignTapped;

			MinNumber = new DecimalButtonsViewModel("");
			MinNumber.Focused = OnMinNumberFocused;

			MaxNumber = new DecimalButtonsViewModel("∞");
			MaxNumber.Focused = OnMaxNumberFocused;
			// The minimum field takes keypad input first, until a field raises its Focused
			// callback.
			_focusedField = MinNumber;

			// These calls must come after both fields exist, because EnableDecimals also sets the
			// fields' AllowDecimals. Callers can change either setting later through the public
			// methods.
			EnableDecimals(true);
			EnableNegatives(false);
			SetCustomSize(-1, 200);
			VerticalContentAlignment = LayoutOptions.End;
		}

		protected override void OnViewIsAppearing(object sender, EventArgs e)
		{
			base.OnViewIsAppearing(sender, e);
			// Cleared on every appearing, so a reopened popup is again submitted automatically
			// when it closes.
			_alreadySubmitted = false;
			if (!_isListeningToKeyboard)
			{
				MessagingCenter.Subscribe<string>(this, "KeyPressed", (key) =>
					{
						KeyPad.PhysicalKeyPressed(key);
					});
				_isListeningToKeyboard = true;
			}
		}

		protected override void OnBeforeClose()
		{
			base.OnBeforeClose();
			// Clearing the flag lets the next appearing subscribe again.
			MessagingCenter.Unsubscribe<string>(this, "KeyPressed");
			_isListeningToKeyboard = false;
			if (!_alreadySubmitted)
			{
				// A popup closed without the submit key still reports the fields' current values
				// to Submitted.
				OnKeyPadSubmitTapped();
			}
		}

		public void SetValue(double min, double max)
		{
			MinNumber?.SetValue(min);
			MaxNumber?.SetValue(max);
		}

		public void FocusMin()
		{
			MinNumber?.Focus();
		}

		public void FocusMax()
		{
			MaxNumber?.Focus();
		}

		public void EnableDecimals(bool allowDecimals)
		{
			KeyPad.EnableDecimals(allowDecimals);
			MinNumber.AllowDecimals = allowDecimals;
			MaxNumber.AllowDecimals = allowDecimals;
		}

		/// <summary>
		/// Unlike EnableDecimals, this configures only the keypad.
		/// </summary>
		public void EnableNegatives(bool allowNegatives)
		{
			KeyPad.EnableNegatives(allowNegatives);
		}

		private void OnKeyPadMinusSignTapped()
		{
			_focusedField?.OnKeypadMinusSignTapped();
		}

		private void OnKeyPadKeyTapped(string key)
		{
			_focusedField?.OnKeyPadKeyTapped(key);
		}

		private void OnKeyPadSubmitTapped()
		{
			if (MinNumber != null && MaxNumber != null)
			{
				// Values are read through GetDecimalResult at submit time. The flag is set before
				// Close(true), so a close that reaches OnBeforeClose does not submit a second
				// time.
				Submitted?.Invoke(MinNumber.GetDecimalResult(),
					MaxNumber.GetDecimalResult());
				_alreadySubmitted = true;
				Close(true);
			}
		}

		private void OnKeyPadBackspaceTapped()
		{
			_focusedField?.OnKeyPadBackspaceTapped();
		}

		private void OKeyPadClearTapped()
		{
			_focusedField?.OnKeyPadClearTapped();
		}

		/// <summary>
		/// The focus handlers keep exactly one field marked as focused.
		/// </summary>
		private void OnMinNumberFocused()
		{
			_focusedField = MinNumber;
			MaxNumber.DeFocus();
		}

		private void OnMaxNumberFocused()
		{
			_focusedField = MaxNumber;
			MinNumber.DeFocus();
		}
	}
}
