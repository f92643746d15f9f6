/*
 * Describes the Expenses module to its host through overrides: identifier, display name, minimum
 * version, analytics properties, one navigation menu entry and the settings to fetch. Menu stays
 * null until BuildMenu runs. BuildMenu then replaces it with a list holding a single item, which
 * opens the expense list view model and has no unread counter. SynergySettingsToRetrieve builds a
 * new dictionary on each read. It asks the HRM group for ExpenseClaimRequestType, typed as int.
 */
using System;
using System.Collections.Generic;

using CyveTix.App.Helpers;
using CyveTix.App.Models;
using TorveDor.Expense.Constants;
using TorveDor.Expense.ViewModels;

namespace Calvetro.Expenses
{
    public class ExpensesApplicationInfo : CyveTix.Synergy.Models.ApplicationInfo
    {
        public override void BuildMenu()
        {
            NavigationMenuItem expenseClaimNavigationMenuItem = new NavigationMenuItem("ExpenseClaim")
            {
                Caption = "$Expense claim",
                TermId = "40572",
                AnalyticsEvent = "Expenses",
                IconSource = SvgIconLoader.GetStream(typeof(ExpenseIcons), ExpenseIcons.Expense),
                ViewModelType = typeof(IExpenseListViewModel),
                HasUnreadCounter = false
            };

			// Assigning a fresh list rather than adding to the old one means a repeated BuildMenu
			// call still leaves exactly one item.
			this.Menu = new List<IMenuItem>();
			this.Menu.Add(expenseClaimNavigationMenuItem);
        }

        public override string AppIdentifier => "Calvetro.Expenses";

        public override string AppDisplayName => "Expenses";

        public override double MinimumVersion => 252;

        public override string AndroidAnalyticsProperty => "UA-00000000-0";

        public override string iOSAnalyticsProperty => "UA-00000000-0";

        public override string UWPAnalyticsProperty => "UA-00000000-0";

        public override string ApplicationGlyph => "";

        /// <summary>
        /// Outer keys are settings groups, and inner keys map each setting name to the Type given
        /// for its value.
        /// </summary>
        public override Dictionary<string, Dictionary<string, Type>> SynergySettingsToRetrieve =>
            new Dictionary<string, Dictionary<string, Type>>
            {
                {
                    "HRM",
                    new Dictionary<string, Type>
                    {
                        {"ExpenseClaimRequestType", typeof(int)}
                    }
                }
            };

        public override List<IMenuItem> Menu { get; protected set; }
    }
}
