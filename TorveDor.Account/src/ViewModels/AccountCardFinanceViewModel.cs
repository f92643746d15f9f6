/*
 * Builds the financial section of an account card from the account's property list. Each optional
 * row gets a formatted string and a visibility flag, and a row whose property is missing, or for
 * some rows empty, is hidden. SetData does all the work and runs on initialization and on every
 * refresh. It reads properties by exact name, either through a cast to a string property or
 * through the base class's GetFieldValue. Currency is set before the credit line because the
 * credit line text embeds it. The labels are translated on every read.
 */
using System;
using System.Linq;
using CyveTix.App.Helpers;
using TorveDor.Account.Accounts;

namespace TorveDor.Account.ViewModels
{
	public class AccountCardFinanceViewmodel : BaseAccountCardViewModel, IAccountCardFinanceViewmodel
	{
		/// <summary>
		/// One flag per optional row, each recomputed by every SetData run; Division has no flag of
		/// its own.
		/// </summary>
		private bool _debtorIsVisible;
		private bool _currencyIsVisible;
		private bool _creditLineIsVisible;
		private bool _paymentConditionIsVisible;
		private bool _creditorAccountIsVisible;
		private bool _offsetAccountIsVisible;
		private bool _bankaccountIsVisible;
		private string _offsetAccount;
		private string _creditLine;
		private string _creditorAccount;
		private string _currency;
		/// <summary>
		/// Label for the code row, built from the account type description in SetData.
		/// </summary>
		private string _debtorCodeLabel;
		private string _debtorCode;
		private string _paymentCondition;
		private string _division;
		private string _bankAccount;

		public AccountCardFinanceViewmodel(INavigationService navigationService)
			: base(navigationService)
		{
			AnalyticsScreenName = "Finance";

			Titlebar?.SetTitle(Translator.Translate("3426", "Financial"));
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();

			SetData();
		}

		#region Visibility Setters
		public bool DebtorIsVisible
		{
			get { return _debtorIsVisible; }
			set
			{
				if (_debtorIsVisible == value) { return; }
				_debtorIsVisible = value;
				RaisePropertyChanged(() => DebtorIsVisible);
			}
		}

		public bool CurrencyIsVisible
		{
			get { return _currencyIsVisible; }
			set
			{
				if (_currencyIsVisible == value) { return; }
				_currencyIsVisible = value;
				RaisePropertyChanged(() => CurrencyIsVisible);
			}
		}

		public bool CreditLineIsVisible
		{
			get { return _creditLineIsVisible; }
			set
			{
				if (_creditLineIsVisible == value) { return; }
				_creditLineIsVisible = value;
				RaisePropertyChanged(() => CreditLineIsVisible);
			}
		}

		public bool PaymentConditionIsVisible
		{
			get { return _paymentConditionIsVisible; }
			set
			{
				if (_paymentConditionIsVisible == value) { return; }
				_paymentConditionIsVisible = value;
				RaisePropertyChanged(() => PaymentConditionIsVisible);
			}
		}

		public bool CreditorAccountIsVisible
		{
			get { return _creditorAccountIsVisible; }
			set
			{
				if (_creditorAccountIsVisible == value) { return; }
				_creditorAccountIsVisible = value;
				RaisePropertyChanged(() => CreditorAccountIsVisible);
			}
		}

		public bool OffsetAccountIsVisible
		{
			get { return _offsetAccountIsVisible; }
			set
			{
				if (_offsetAccountIsVisible == value) { return; }
				_offsetAccountIsVisible = value;
				RaisePropertyChanged(() => OffsetAccountIsVisible);
			}
		}

		public bool BankAccountIsVisible
		{
			get { return _bankaccountIsVisible; }
			set
			{
				if (_bankaccountIsVisible == value) { return; }
				_bankaccountIsVisible = value;
				RaisePropertyChanged(() => BankAccountIsVisible);
			}
		}

		#endregion Visibility Setters

		#region Data Setters

		public string OffsetAccount
		{
			get { return _offsetAccount; }
			set
			{
				// Ordinal comparison, so a change in letter case alone still raises
				// PropertyChanged; the other string setters work the same way.
				if (string.Equals(_offsetAccount, value, StringComparison.Ordinal)) { return; }
				_offsetAccount = value;
				RaisePropertyChanged(() => OffsetAccount);
			}
		}

		public string CreditLine
		{
			get { return _creditLine; }
			set
			{
				if (string.Equals(_creditLine, value, StringComparison.Ordinal)) { return; }
				_creditLine = value;
				RaisePropertyChanged(() => CreditLine);
			}
		}

		public string CreditorAccount
		{
			get { return _creditorAccount; }
			set
			{
				if (string.Equals(_creditorAccount, value, StringComparison.Ordinal)) { return; }
				_creditorAccount = value;
				RaisePropertyChanged(() => CreditorAccount);
			}
		}

		public string Currency
		{
			get { return _currency; }
			set
			{
				if (string.Equals(_currency, value, StringComparison.Ordinal)) { return; }
				_currency = value;
				RaisePropertyChanged(() => Currency);
			}
		}

		public string DebtorCodeLabel
		{
			get { return _debtorCodeLabel; }
			set
			{
				if (string.Equals(_debtorCodeLabel, value, StringComparison.Ordinal)) { return; }
				_debtorCodeLabel = value;
				RaisePropertyChanged(() => DebtorCodeLabel);
			}
		}

		public string DebtorCode
		{
			get { return _debtorCode; }
			set
			{
				if (string.Equals(_debtorCode, value, StringComparison.Ordinal)) { return; }
				_debtorCode = value;
				RaisePropertyChanged(() => DebtorCode);
			}
		}

		public string PaymentCondition
		{
			get { return _paymentCondition; }
			set
			{
				if (string.Equals(_paymentCondition, value, StringComparison.Ordinal)) { return; }
				_paymentCondition = value;
				RaisePropertyChanged(() => PaymentCondition);
			}
		}

		public string Division
		{
			get { return _division; }
			set
			{
				if (string.Equals(_division, value, StringComparison.Ordinal)) { return; }
				_division = value;
				RaisePropertyChanged(() => Division);
			}
		}

		public string BankAccount
		{
			get { return _bankAccount; }
			set
			{
				if (string.Equals(_bankAccount, value, StringComparison.Ordinal)) { return; }
				_bankAccount = value;
				RaisePropertyChanged(() => BankAccount);
			}
		}

		#endregion Data Setters

		#region Labels

		/// <summary>
		/// Expression-bodied, so the translation runs on each read and is not cached.
		/// </summary>
		public string BankAccountLabel =>
			Translator.Translate("8372", "Bank account");

		public string OffsetAccountLabel =>
			Translator.Translate("9191", "Offset account");

		public string CreditorAccountLabel =>
			Translator.Translate("455", "Creditor account");

		public string PaymentConditionLabel =>
			Translator.Translate("1148", "Payment condition");

		public string CreditLineLabel =>
			Translator.Translate("8502", "Credit line");

		public string DivisionLabel =>
			Translator.Translate("64", "Division");

		#endregion Labels

		private void SetData()
		{

			// The property is located by calvetro, case-sensitive name and cast to a string property.
			// A property with that name but another value type makes the cast throw.
			var companyCodeProp = (AccountProperty<string>) Parameter.Account.Properties.FirstOrDefault(p => p.Name.Equals("CompanyCode", StringComparison.Ordinal));
			if (companyCodeProp != null)
			{
				// Example: value 100 with description Main gives 100 - Main; a null description
				// leaves 100 followed by the dash and a trailing blank.
				Division = companyCodeProp.Value + " - " + companyCodeProp.BrowserDisplayDescription;
			}

			var codeField = "DebtorCode";
			
			// Example: a type description of Customer gives Customer (Code).
			DebtorCodeLabel = Parameter.Account.AccountTypeDescription + " (Code)";

			// An account type code of S reads CreditorCode instead of DebtorCode, so the same row
			// shows either code under the type-specific label.
			if (Parameter.Account.AccountTypeCode == "S")
			{
				codeField = "CreditorCode";
			}

			// Same exact-name lookup and cast as for CompanyCode; a found property makes the row
			// visible even when its value is null.
			var debtorProp = (AccountProperty<string>)Parameter.Account.Properties.FirstOrDefault(p => p.Name.Equals(codeField, StringComparison.Ordinal));

			if (debtorProp != null)
			{
				// The leading blanks are trimmed. A null value leaves the code empty.
				DebtorCode = debtorProp.Value?.TrimStart();
				DebtorIsVisible = true;
			}
			else
			{
				DebtorIsVisible = false;
			}

			var currencyProp = (AccountProperty<string>)Parameter.Account.Properties.FirstOrDefault(p => p.Name.Equals("CurrencyCode", StringComparison.Ordinal));

			if (currencyProp != null)
			{
				// Currency has to be assigned before the credit line below reads it.
				CurrencyIsVisible = true;
				Currency = currencyProp.Value;
			}
			else
			{
				CurrencyIsVisible = false;
			}

			// Read as a nullable int; null hides the row.
			var creditLine = GetFieldValue<int?>("CreditLine", null);

			if (creditLine != null)
			{
				// F formats with two decimals in the current culture. Example: EUR and 5000 give
				// EUR 5000.00 with a dot separator; if Currency is still null, the text starts
				// with a blank.
				CreditLine = $"{Currency} {creditLine.Value:F}";
				CreditLineIsVisible = true;
			}
			else
			{
				CreditLineIsVisible = false;
			}

			// Payment condition
			var paymentCondition = GetFieldValue<string>("PaymentCondition", null);
			var paymentConditionDescription = GetFieldValue<string>("PaymentConditionDescription", null);

			// The row needs a non-blank code, and the description is appended only when it is
			// non-blank too. Example: 30 and Net 30 give 30 - Net 30, while 30 with a blank
			// description gives just 30.
			if (!string.IsNullOrWhiteSpace(paymentCondition))
			{
				if (!string.IsNullOrWhiteSpace(paymentConditionDescription))
				{
					PaymentCondition = paymentCondition + " - " + paymentConditionDescription;
				}
				else
				{
					PaymentCondition = paymentCondition;
				}

				PaymentConditionIsVisible = true;
			}
			else
			{
				PaymentConditionIsVisible = false;
			}

			// Creditor account
			var creditorAccount = GetFieldValue<string>("CreditorAccount", null);

			// Null hides the row; an empty string still shows it, with a dash as placeholder.
			if (creditorAccount != null)
			{
				CreditorAccount = string.IsNullOrEmpty(creditorAccount) ? "-" : creditorAccount;
				CreditorAccountIsVisible = true;
			}
			else
			{
				CreditorAccountIsVisible = false;
			}

			// Offset account

			var offsetProp = (AccountProperty<string>)Parameter.Account.Properties.FirstOrDefault(p => p.Name.Equals("OffsetLedgerAccount", StringComparison.Ordinal));

			// Unlike the creditor and bank accounts, an empty value hides this row.
			if (offsetProp != null && !string.IsNullOrEmpty(offsetProp.Value))
			{
				// Trim strips only outer blanks. Example: 4000 with Sales gives 4000 - Sales, but
				// an empty description gives 4000 -, which keeps the dash.
				OffsetAccount = (offsetProp.Value + " - " + offsetProp.BrowserDisplayDescription).Trim();
				OffsetAccountIsVisible = true;
			}
			else
			{
				OffsetAccountIsVisible = false;
			}

			// BankAccount account

			var bank = GetFieldValue<string>("BankAccount", null);

			// Same rule as the creditor account: null hides the row and empty shows a dash.
			if (bank != null)
			{
				BankAccount = string.IsNullOrEmpty(bank) ? "-" : bank;
				BankAccountIsVisible = true;
			}
			else
			{
				BankAccountIsVisible = false;
			}

			// Cleared here, so both the initial load and a refresh end with the loading state off.
			IsLoading = false;
		}

		/// <summary>
		/// A refresh recomputes every row from Parameter.Account in the same order.
		/// </summary>
		protected override void RefreshData()
		{
			SetData();
		}
	}
}
